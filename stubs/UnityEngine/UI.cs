// Stands in for Unity's UnityEngine.Events (UnityEvent, UnityAction), UnityEngine.EventSystems (pointer and drag
// handlers, EventSystem) and UnityEngine.UI (uGUI components). Events really call their listeners; toggles tell
// their group and their value-changed listeners; widgets hold their values and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngineHost;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveListener(UnityAction call) { calls.Remove(call); }
        public void RemoveAllListeners() { calls.Clear(); }
        public void Invoke() { foreach (var call in calls.ToList()) call(); }
    }

    [Serializable]
    public abstract class UnityEvent<T0>
    {
        [NonSerialized] readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { calls.Add(call); }
        public void Invoke(T0 arg0) { foreach (var call in calls.ToList()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        internal virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem currentSystem;
        public static EventSystem current
        {
            // With no current system, this stub creates a new EventSystem object and returns it,
            // unlike Unity, which returns null.
            get { return currentSystem ? currentSystem : new GameObject("EventSystem", typeof(EventSystem)).GetComponent<EventSystem>(); }
            set { currentSystem = value; }
        }
        protected override void OnEnable() { currentSystem = this; }
        // No pointer is ever over the headless UI.
        public bool IsPointerOverGameObject(int pointerId) { return false; }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public void SetNativeSize()
        {
            if (sprite != null && rectTransform != null) rectTransform.sizeDelta = sprite.rect.size;
        }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        public bool interactable { get; set; } = true;
        public Image image { get; set; }
        internal override bool IsActive() { return base.IsActive() && interactable; }
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public UnityEvent onClick { get; set; } = new UnityEvent();
        /// <summary>
        /// Any click fires onClick here, while Unity's Button ignores clicks from buttons other
        /// than the left one.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive()) onClick.Invoke(); }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        bool on;
        ToggleGroup toggleGroup;
        public ToggleGroup group
        {
            get { return toggleGroup; }
            set { toggleGroup = value; if (on && value != null) value.TurnOthersOff(this); }
        }
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                if (!value && toggleGroup != null && !toggleGroup.allowSwitchOff && !toggleGroup.OthersOn(this)) return;
                on = value;
                if (on && toggleGroup != null) toggleGroup.TurnOthersOff(this);
                onValueChanged.Invoke(on);
            }
        }
        public virtual void OnPointerClick(PointerEventData eventData) { if (IsActive()) isOn = !isOn; }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff { get; set; }
        IEnumerable<Toggle> Members() { return Engine.Find(typeof(Toggle), false).Cast<Toggle>().Where(t => t.group == this); }
        internal bool OthersOn(Toggle toggle) { return Members().Any(t => t != toggle && t.isOn); }
        internal void TurnOthersOff(Toggle toggle)
        {
            bool allow = allowSwitchOff;
            allowSwitchOff = true;
            foreach (var t in Members().Where(t => t != toggle)) t.isOn = false;
            allowSwitchOff = allow;
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public string text { get; set; } = "";
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            internal readonly string text;
            public OptionData(string text) { this.text = text; }
        }
        int selected;
        readonly List<OptionData> options = new List<OptionData>();
        public int value { get { return selected; } set { selected = Mathf.Clamp(value, 0, Math.Max(options.Count - 1, 0)); } }
        public void AddOptions(List<string> options) { this.options.AddRange(options.Select(o => new OptionData(o))); }
        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); }
        public void ClearOptions() { options.Clear(); selected = 0; }
    }

    public class Scrollbar : Selectable
    {
        float position;
        /// <summary>
        /// Here the value is only clamped. Unity's Scrollbar also raises onValueChanged when the
        /// value changes, and this stub has no such event.
        /// </summary>
        public float value { get { return position; } set { position = Mathf.Clamp01(value); } }
    }

    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content { get; set; }
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public float verticalNormalizedPosition
        {
            // Here the position is a stored number, unlike Unity's ScrollRect, which works it out
            // from the content and viewport bounds and moves the content when it is set.
            get { return verticalScrollbar != null ? verticalScrollbar.value : vertical; }
            set { vertical = Mathf.Clamp01(value); if (verticalScrollbar != null) verticalScrollbar.value = vertical; }
        }
        float vertical;
        /// <summary>
        /// Drags do nothing here, unlike Unity's ScrollRect, which moves its content with the
        /// pointer.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class LayoutElement : UIBehaviour
    {
        public float minHeight { get; set; } = -1f;
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio { get; set; } = 1f;
    }

    public static class LayoutRebuilder
    {
        // Layout is not computed headless: positions are what the code sets.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
