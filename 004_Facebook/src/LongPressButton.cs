/*
 * A Selectable button that tells a short click from a long press. Update counts the time held
 * while the pointer is down and fires onLongPress once that time passes delay. Releasing or
 * leaving fires onLongPressReleased, but only after a long press. OnPointerClick fires onClick
 * only for presses shorter than delay.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Long press button.
/// </summary>
public class LongPressButton : Selectable, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    [SerializeField]
    private bool m_useUnscaledTime;

    [MinValue(0f)]
    [SerializeField]
    private float m_delay = 1f;

    [SerializeField]
    private UnityEvent m_onClick;

    [SerializeField]
    private UnityEvent m_onLongPress;

    [SerializeField]
    private UnityEvent m_onLongPressReleased;

    private bool pressed;

    private bool down;

    private float downTime;

    public float delay
    {
        get { return m_delay; }
        set { m_delay = value; }
    }

    public float normalizedDownTime
    {
        // Fraction of the delay held so far, from 0 to 1. For example, 0.5 s held with a 1 s delay
        // gives 0.5; it reads 0 when the button is not down or delay is 0.
        get { return (down && delay > 0) ? Mathf.Clamp01(downTime / delay) : 0; }
    }

    public bool isPressed
    {
        get { return pressed; }
    }

    public bool isDown
    {
        get { return down; }
    }

    public bool useUnscaledTime
    {
        get { return m_useUnscaledTime; }
        set { m_useUnscaledTime = value; }
    }

    public UnityEvent onClick
    {
        get { return m_onClick; }
    }

    public UnityEvent onLongPress
    {
        get { return m_onLongPress; }
    }

    public UnityEvent onLongPressReleased
    {
        get { return m_onLongPressReleased; }
    }

    private float deltaTime { get { return useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime; } }

    void Update()
    {
        if (!down) { return; }
        if (!pressed)
        {
            downTime += deltaTime;
            // The test is strictly greater, so holding for exactly delay seconds is not yet a long
            // press. Setting pressed stops further counting, so the event fires only once per
            // hold.
            if (downTime > delay)
            {
                if (onLongPress != null) { onLongPress.Invoke(); }
                pressed = true;
            }
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Clears the hold so a press does not carry over once the button is disabled.
        pressed = false;
        down = false;
        downTime = 0;
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        base.OnPointerDown(eventData);
        if (!pressed)
        {
            down = true;
            pressed = false;
            downTime = 0;
        }
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        base.OnPointerUp(eventData);
        if (pressed && onLongPressReleased != null) { onLongPressReleased.Invoke(); }
        pressed = false;
        down = false;
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        if (pressed && onLongPressReleased != null) { onLongPressReleased.Invoke(); }
        pressed = false;
        down = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // downTime is not reset on release, so it holds the length of the last press. A 0.4 s
        // press with delay 1 fires onClick, while a 1.2 s hold that already fired onLongPress does
        // not.
        if (downTime < delay) { onClick.Invoke(); }
    }
}
