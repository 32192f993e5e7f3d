using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// While enabled, drives OnUpdate with a factor running from 0 to 1 (or back from 1 to 0) over
/// duration seconds; at the end it disables itself and fires onFinishedEvent once. Ugi tells
/// entering from exiting tweens by group.
/// </summary>
public abstract class TweenBase : MonoBehaviour
{
    public int group;

    public float duration = 1f;

    public UnityEvent onFinishedEvent = new UnityEvent();

    private float time;

    private bool forward = true;

    /// <summary>
    /// 0 at 'from', 1 at 'to'. Setting it jumps the value there.
    /// </summary>
    public float NormalizedTime
    {
        get { return time; }
        set { Sample(value); }
    }

    public void Sample(float factor)
    {
        time = factor;
        OnUpdate(factor);
    }

    /// <summary>
    /// Jumps to the start end ('from' when forward, 'to' when not) and plays from there.
    /// </summary>
    public void ResetAndPlay(bool forward)
    {
        Sample(forward ? 0f : 1f);
        Play(forward);
    }

    /// <summary>
    /// These play on from where the tween stands, so a reverse mid-way goes back the way it came.
    /// </summary>
    public void PlayForward() { Play(true); }

    public void PlayReverse() { Play(false); }

    protected abstract void OnUpdate(float factor);

    private void Play(bool forward)
    {
        this.forward = forward;
        enabled = true;
    }

    private void Update()
    {
        // A zero duration reaches the end on the first frame.
        time += (duration > 0f ? Time.deltaTime / duration : 1f) * (forward ? 1f : -1f);
        bool finished = forward ? time >= 1f : time <= 0f;
        Sample(Mathf.Clamp01(time));

        if (finished)
        {
            // Disabled before the event, so a listener may start the tween again.
            enabled = false;
            onFinishedEvent.Invoke();
        }
    }
}
