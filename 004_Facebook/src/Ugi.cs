/*
 * Drives a UI widget through one show cycle: entry tweens, a hold, exit tweens, then completion.
 * Callers pass Display objects to Show, and each one either fills the next free Text, Image or
 * event-card slot or records an entry or exit position and scale; slots left unclaimed are then
 * cleared. Show builds RectTweenPosition and RectTweenScale components from those settings in
 * group 100 (entering) or 101 (exiting), collects the child tweens of both groups and starts the
 * entering ones. Update then advances a state machine by counting tween finish events, waits
 * HoldTime seconds (or for End when IgnoreTiming is set), fires OnExit, plays the exit tweens and
 * finally fires OnComplete. Delayed callbacks registered through Display.Callback run from Update,
 * timed from the start of the hold.
 */
using System.Collections.Generic;
using System.Linq;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

[RequireComponent(typeof(RectTransform))]
public class Ugi : MonoBehaviour
{
    /// <summary>
    /// Tween group ids that mark a TweenBase as part of the entry or exit animation; FindTweens
    /// sorts child tweens by these, and any other group value (RemoveExistingTweens sets -1) is
    /// ignored.
    /// </summary>
    private const int EnteringGroup = 100;
    private const int ExitingGroup = 101;

    /// <summary>
    /// Slots filled in call order by String and StringUpper displays: the first text display goes
    /// to Text1, the second to Text2, the third to Text3.
    /// </summary>
    public Text Text1;
    public Text Text2;
    public Text Text3;
    public Image Image1;
    public EventCardWidget EventCard1;
    /// <summary>
    /// Seconds spent in the Holding state before exiting, unless IgnoreTiming is true, in which
    /// case only End() finishes the hold.
    /// </summary>
    [Range(0, 10)]
    public float HoldTime = 1.0f;
    public bool IgnoreTiming = false;

    /// <summary>
    /// Next-slot cursors for the GetNext methods; each is pre-incremented, so 0 means nothing is
    /// claimed yet and textIndex 2 means Text1 and Text2 are taken.
    /// </summary>
    private int textIndex = 0;
    private int imageIndex = 0;
    private int eventCardIndex = 0;

    /// <summary>
    /// Tweens collected by FindTweens for each group; their finish events increment tweenInCount or
    /// tweenOutCount.
    /// </summary>
    private readonly List<TweenBase> tweenIns = new List<TweenBase>();
    private readonly List<TweenBase> tweenOuts = new List<TweenBase>();
    /// <summary>
    /// Pending (delay, callback) pairs; the delay is in seconds after the hold began, and each pair
    /// is removed once it fires.
    /// </summary>
    private readonly List<KeyValuePair<float, DefaultDelegate>> callbacks = new List<KeyValuePair<float, DefaultDelegate>>();

    /// <summary>
    /// Entry and exit settings, set by EnterFrom and ExitTo displays or the write-only properties
    /// below; null means Show builds no tween of that kind.
    /// </summary>
    private UgiScreenPosition enterFromPos = null;
    private UgiScreenPosition exitToPos = null;
    private Vector3? enterFromScale = null;
    private Vector3? enterToScale = null;
    private Vector3? exitToScale = null;

    private DefaultDelegate onExit = null;
    private DefaultDelegate onComplete = null;

    private State state = State.Waiting;

    /// <summary>
    /// Finish counts compared against the collected tween lists; a stage is done once its count
    /// reaches its list size, so an empty list finishes on the next Update.
    /// </summary>
    private int tweenInCount = 0;
    private int tweenOutCount = 0;
    /// <summary>
    /// Time.time when Holding began, and null outside the hold; it gates both the hold timer and
    /// the delayed callbacks.
    /// </summary>
    private float? holdStartTime = null;
    /// <summary>
    /// Set only by End; read in place of the timer when IgnoreTiming is true.
    /// </summary>
    private bool holdComplete = false;

    public RectTransform RectTransform { get { return transform as RectTransform; } }
    public bool IsEntering { get { return state > State.Entering; } }

    public UgiScreenPosition EnterFromPos { set { enterFromPos = value; } }
    public UgiScreenPosition ExitToPos { set { exitToPos = value; } }
    public Vector3 EnterFromScale { set { enterFromScale = value; } }
    public Vector3 EnterToScale { set { enterToScale = value; } }
    public Vector3 ExitToScale { set { exitToScale = value; } }

    public void AddUpdateCallback(float delay, DefaultDelegate callback) { callbacks.Add(new KeyValuePair<float, DefaultDelegate>(delay, callback)); }
    /// <summary>
    /// These setters combine delegates with +=, so assigning twice subscribes both handlers, and
    /// nothing in this class removes them.
    /// </summary>
    public DefaultDelegate OnExit { set { onExit += value; } }
    public DefaultDelegate OnComplete { set { onComplete += value; } }

    /// <summary>
    /// Walks a slash-separated path of child names from this transform, one FindChild per segment,
    /// then activates the last object found; for example "Panel/Button" finds Panel and then its
    /// child Button.
    /// </summary>
    public void ActivateWidget(string path)
    {
        var tokens = path.Split('/');

        var current = transform;
        foreach (var token in tokens) { current = current.FindChild(token); }
        current.gameObject.SetActive(true);
    }

    /// <summary>
    /// Same path walk as ActivateWidget, deactivating the target instead.
    /// </summary>
    public void DeactivateWidget(string path)
    {
        var tokens = path.Split('/');

        var current = transform;
        foreach (var token in tokens) { current = current.FindChild(token); }
        current.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reparents under view with worldPositionStays false, so the local position, rotation and
    /// scale are kept, then runs the display overload.
    /// </summary>
    public void Show(RectTransform view, params Display[] displays)
    {
        var rt = transform as RectTransform;
        rt.SetParent(view, false);

        Show(displays);
    }

    /// <summary>
    /// Applies each non-null display in argument order, so the order of String displays decides
    /// which Text slot each one lands in. Afterwards the slots no display claimed are drained
    /// through the GetNext methods and cleared; with a single String display, for example, Text2
    /// and Text3 are disabled and emptied.
    /// </summary>
    public void Show(params Display[] displays)
    {
        foreach (var display in displays) { if (display != null) { display.Apply(this, name); } }

        Text text;
        // Each loop stops at the first null, which its GetNext method returns once the cursor
        // passes the last slot.
        while ((text = GetNextText()) != null) { Display.Clear(text); }
        Image image;
        while ((image = GetNextImage()) != null) { Display.Clear(image); }
        EventCardWidget eventCard;
        while ((eventCard = GetNextEventCard()) != null) { Display.Clear(eventCard); }

        Show();
    }

    /// <summary>
    /// Builds the tween components and starts entry; it runs last, after displays have set
    /// positions and scales.
    /// </summary>
    public void Show()
    {
        // Earlier tweens of a group about to be rebuilt are removed first, so the new tweens
        // replace them.
        if (enterFromPos != null || enterFromScale != null) { RemoveExistingTweens(EnteringGroup); }
        if (exitToPos != null || exitToScale != null) { RemoveExistingTweens(ExitingGroup); }
    
        if (enterFromPos != null)
        {
            // The entry position tween runs from the computed position to where the widget sits
            // now, and stays disabled until Enter calls ResetAndPlay.
            var tween = gameObject.AddComponent<RectTweenPosition>();
            tween.group = EnteringGroup;
            tween.from = enterFromPos.GetValue(GetComponentInParent<Canvas>(), transform as RectTransform);
            tween.SetToToCurrentValue();
            tween.enabled = false;
        }
        // A scale tween is built if either end is given, and the missing end falls back to the
        // tween's current Value; for example, setting only EnterFromScale to zero gives a grow
        // from zero to the present scale.
        if (enterFromScale != null || enterToScale != null)
        {
            var tween = gameObject.AddComponent<RectTweenScale>();
            tween.group = EnteringGroup;
            tween.from = enterFromScale ?? tween.Value;
            tween.to = enterToScale ?? tween.Value;
            tween.enabled = false;
        }
        // Exit tweens take their start from the position or scale captured here at Show time, not
        // from where the widget is when exit begins.
        if (exitToPos != null)
        {
            var tween = gameObject.AddComponent<RectTweenPosition>();
            tween.group = ExitingGroup;
            tween.SetFromToCurrentValue();
            tween.to = exitToPos.GetValue(GetComponentInParent<Canvas>(), transform as RectTransform);
            tween.enabled = false;
        }
        if (exitToScale != null)
        {
            var tween = gameObject.AddComponent<RectTweenScale>();
            tween.group = ExitingGroup;
            tween.SetFromToCurrentValue();
            tween.to = exitToScale.Value;
            tween.enabled = false;
        }

        // FindTweens scans every child, so tweens in groups 100 and 101 already placed on child
        // objects take part alongside the ones just added.
        FindTweens();
        Enter();
    }

    /// <summary>
    /// Ends the hold early only when IgnoreTiming is true; while the timer is in use this flag is
    /// never read.
    /// </summary>
    public void End() { holdComplete = true; }

    /// <summary>
    /// Each call claims the next slot and advances its cursor, even when it returns null.
    /// </summary>
    protected Text GetNextText() { switch (++textIndex) { case 1: return Text1; case 2: return Text2; case 3: return Text3; } return null; }
    protected Image GetNextImage() { switch (++imageIndex) { case 1: return Image1; } return null; }
    protected EventCardWidget GetNextEventCard() { switch (++eventCardIndex) { case 1: return EventCard1; } return null; }

    void Update()
    {
        // Fires each callback whose delay has passed since the hold began and drops it from the
        // list; a delay of 0.5 with the hold starting at t=10 fires on the first frame after
        // t=10.5. Once Exit clears holdStartTime, callbacks not yet due stay unfired.
        if (holdStartTime != null) { callbacks.RemoveAll(callback => { if (UnityEngine.Time.time > holdStartTime.Value + callback.Key) { callback.Value.Invoke(this); return true; } return false; }); }

        switch (state)
        {
            case State.Entering:
                // Entering ends once every collected entry tween has reported finishing; with
                // none, it passes on the first frame.
                if (tweenInCount >= tweenIns.Count) { state = State.Holding; }
                break;
            case State.Holding:
                // The hold clock starts on the first Holding frame, so HoldTime and callback
                // delays both count from there.
                holdStartTime = holdStartTime ?? UnityEngine.Time.time;
                // With HoldTime 1 and a hold starting at t=3, Exit runs on the first frame where
                // Time.time >= 4.
                if (IgnoreTiming ? holdComplete : UnityEngine.Time.time >= holdStartTime + HoldTime)
                {
                    // Cleared before Exit so that both the hold timer and the pending callbacks
                    // stop.
                    holdStartTime = null;
                    Exit();
                }
                break;
            case State.Exiting:
                // OnComplete fires once here; Complete matches no case, so later Updates do
                // nothing.
                if (tweenOutCount >= tweenOuts.Count)
                {
                    state = State.Complete;
                    if (onComplete != null) { onComplete.Invoke(this); }
                }
                break;
        }
    }

    /// <summary>
    /// Subscribes to finish events and sorts tweens into the two lists by group, ignoring every
    /// other group; the lists are appended to, not cleared.
    /// </summary>
    private void FindTweens()
    {
        var tweens = GetComponentsInChildren<TweenBase>();
        foreach (var tween in tweens)
        {
            switch (tween.group)
            {
                case EnteringGroup:
                    tween.onFinishedEvent.AddListener(TweenInFinished);
                    tweenIns.Add(tween);
                    break;
                case ExitingGroup:
                    tween.onFinishedEvent.AddListener(TweenOutFinished);
                    tweenOuts.Add(tween);
                    break;
            }
        }
    }

    /// <summary>
    /// Entry tweens are first sampled at their end (1f), leaving the widget in its final entry
    /// state before the component goes. Setting the group to -1 keeps FindTweens in the same Show
    /// from collecting them, because Destroy only takes effect after the current frame.
    /// </summary>
    private void RemoveExistingTweens(int group)
    {
        var tweens = GetComponentsInChildren<TweenBase>().Where(t => t.group == group).ToList();
        tweens.ForEach(t =>
        {
            if (group == EnteringGroup) { t.Sample(1f); }
            t.group = -1;
            Destroy(t);
        });
    }

    private Text GetText(int index) { switch (index) { case 1: return Text1; case 2: return Text2; case 3: return Text3; } return null; }

    /// <summary>
    /// Resets the finish counter and restarts each entry tween from its start.
    /// </summary>
    private void Enter()
    {
        state = State.Entering;
        tweenInCount = 0;
        foreach (var tween in tweenIns) { tween.ResetAndPlay(true); }
    }
    /// <summary>
    /// OnExit runs before the exit tweens start, so its handlers see the widget still in its held
    /// state.
    /// </summary>
    private void Exit()
    {
        if (onExit != null) { onExit.Invoke(this); }
        state = State.Exiting;
        tweenOutCount = 0;
        foreach (var tween in tweenOuts) { tween.ResetAndPlay(true); }
    }

    private void TweenInFinished() { ++tweenInCount; }
    private void TweenOutFinished() { ++tweenOutCount; }


    /// <summary>
    /// One piece of content or one setting handed to Show; Apply either claims a slot on the Ugi or
    /// stores an animation setting. The static helpers enable a slot with content, or disable it
    /// and empty it.
    /// </summary>
    public abstract class Display
    {
        public abstract bool IsActive { get; }
        public abstract void Apply(Ugi ugi, string name);

        public static void Clear(Text text) { text.enabled = false; text.text = string.Empty; }
        public static void Set(Text text, string str) { text.enabled = true; text.text = str; }

        public static void Clear(Image image) { image.enabled = false; image.sprite = null; }
        public static void Set(Image image, Sprite sprite) { image.enabled = true; image.sprite = sprite; }

        public static void Clear(EventCardWidget eventCard) { eventCard.Hide(); }
        public static void Set(EventCardWidget eventCard, GameState gameState, Row card) { eventCard.Show(gameState, card); }

        public class String : Display
        {
            private readonly string str;

            public String(string str) { this.str = str; }
            public String(string format, params object[] args) : this(string.Format(format, args)) { }
            public override bool IsActive { get { return !string.IsNullOrEmpty(str); } }
            /// <summary>
            /// An empty string still claims a Text slot but clears it, which lets a caller skip a
            /// slot; a non-empty string with no slot left trips the assert.
            /// </summary>
            public override void Apply(Ugi ugi, string name)
            {
                var text = ugi.GetNextText();
                if (IsActive)
                {
                    HardCore.Debug.Assert(text != null, () => string.Format("Attempt to display String {0} on {1} '{2}' with found null Text!", ugi.textIndex, typeof(Ugi).FullName, name));
                    if (text != null) { Set(text, str); }
                }
                else if (text != null) { Clear(text); }
            }

            public override string ToString() { return string.Format("{0} ({1})", GetType().FullName, str); }
        }

        public class StringUpper : String
        {
            /// <summary>
            /// ToUpper uses the current culture's casing rules.
            /// </summary>
            public StringUpper(string str) : base(str.ToUpper()) { }
            public StringUpper(string format, params object[] args) : base(string.Format(format, args).ToUpper()) { }
        }

        public class Picture : Display
        {
            private readonly Sprite sprite;

            public Picture(Sprite sprite) { this.sprite = sprite; }
            public override bool IsActive { get { return sprite != null; } }
            /// <summary>
            /// Same slot rule as String: a null sprite claims the next Image and clears it.
            /// </summary>
            public override void Apply(Ugi ugi, string name)
            {
                var image = ugi.GetNextImage();
                if (IsActive)
                {
                    HardCore.Debug.Assert(image != null, () => string.Format("Attempt to display Picture {0} on {1} '{2}' found null Image!", ugi.imageIndex, typeof(Ugi).FullName, name));
                    if (image != null) { Set(image, sprite); }
                }
                else if (image != null) { Clear(image); }
            }

            public override string ToString() { return string.Format("{0} ({1})", GetType().FullName, sprite != null ? sprite.name : "Null"); }
        }

        public class EventCard: Display
        {
            private readonly GameState gameState;
            private readonly Row card;

            public EventCard(GameState gameState, Row card) { this.gameState = gameState; this.card = card; }
            public override bool IsActive { get { return card != null; } }
            /// <summary>
            /// A null card claims the next event-card slot and hides it; a non-null card shows it
            /// with the given game state.
            /// </summary>
            public override void Apply(Ugi ugi, string name)
            {
                var eventCard = ugi.GetNextEventCard();
                if (IsActive)
                {
                    HardCore.Debug.Assert(eventCard != null, () => string.Format("Attempt to display Event Card {0} on {1} '{2}' found null Image!", ugi.eventCardIndex, typeof(Ugi).FullName, name));
                    if (eventCard != null) { Set(eventCard, gameState, card); }
                }
                else if (eventCard != null) { Clear(eventCard); }
            }

            public override string ToString() { return string.Format("{0} ({1})", GetType().FullName, card != null ? (string)card.Get<HardCore.Blackboard.Text>("title") : "Null"); }
        }

        public class Callback : Display
        {
            /// <summary>
            /// Measured in seconds from the start of the Ugi's hold, not from Show.
            /// </summary>
            private readonly float delay;
            private readonly DefaultDelegate callback;

            public Callback(float delay, DefaultDelegate callback) { this.delay = delay; this.callback = callback; }
            public override bool IsActive { get { return callback != null; } }
            /// <summary>
            /// This registers the callback only when IsActive reports true, so a null callback is skipped.
            /// </summary>
            public override void Apply(Ugi ugi, string name) { if (IsActive) { ugi.AddUpdateCallback(delay, callback); } }
        }

        /// <summary>
        /// Claims no slot and only records an entry position and/or scale on the Ugi for Show to
        /// turn into tweens; any part left null does not change what the Ugi already holds.
        /// </summary>
        public class EnterFrom : Display
        {
            private readonly UgiScreenPosition screenPosition = null;
            private readonly Vector3? scale = null;

            public EnterFrom(UgiScreenPosition screenPosition, Vector3 scale) { this.screenPosition = screenPosition; this.scale = scale; }
            public EnterFrom(UgiScreenPosition screenPosition) { this.screenPosition = screenPosition; scale = null; }
            public EnterFrom(Vector3 scale) { screenPosition = null; this.scale = scale; }

            public override bool IsActive { get { return screenPosition != null || scale != null; } }
            public override void Apply(Ugi ugi, string name) { if (screenPosition != null) { ugi.EnterFromPos = screenPosition; } if (scale != null) { ugi.EnterFromScale = scale.Value; } }
        }

        /// <summary>
        /// Exit counterpart of EnterFrom, recording the target position and/or scale in the same
        /// way.
        /// </summary>
        public class ExitTo : Display
        {
            private readonly UgiScreenPosition screenPosition = null;
            private readonly Vector3? scale = null;

            public ExitTo(UgiScreenPosition screenPosition, Vector3 scale) { this.screenPosition = screenPosition; this.scale = scale; }
            public ExitTo(UgiScreenPosition screenPosition) { this.screenPosition = screenPosition; scale = null; }
            public ExitTo(Vector3 scale) { screenPosition = null; this.scale = scale; }

            public override bool IsActive { get { return screenPosition != null || scale != null; } }
            public override void Apply(Ugi ugi, string name) { if (screenPosition != null) { ugi.ExitToPos = screenPosition; } if (scale != null) { ugi.ExitToScale = scale.Value; } }
        }
    }

    /// <summary>
    /// Maps one axis of a position spec to a canvas-space offset from the centre, given the canvas
    /// size and the widget size on that axis.
    /// </summary>
    public abstract class UgiScreenAxis
    {
        public abstract float GetValue(float axisSize, float widgetSize);

        public class Normalized : UgiScreenAxis
        {
            private readonly float value;
            public Normalized(float value) { this.value = value; }
            /// <summary>
            /// Values from -1 to 1 span the half-extent; an axis of 800 with value 0.5 gives 200.
            /// </summary>
            public override float GetValue(float axisSize, float widgetSize) { return (axisSize * 0.5f) * value; }
        }

        public class OnCanvas : UgiScreenAxis
        {
            private readonly float value;
            public OnCanvas(float value) { this.value = value; }
            /// <summary>
            /// Returns the value unchanged in canvas units, ignoring both sizes.
            /// </summary>
            public override float GetValue(float axisSize, float widgetSize) { return value; }
        }

        public class BelowMin : UgiScreenAxis
        {
            public BelowMin() { }
            /// <summary>
            /// Places the widget just beyond the low edge: axis 800 and widget 100 give -450, so
            /// the centre sits half the widget's size past -400.
            /// </summary>
            public override float GetValue(float axisSize, float widgetSize) { return -(axisSize + widgetSize) / 2f; }
        }

        public class AboveMax : UgiScreenAxis
        {
            public AboveMax() { }
            /// <summary>
            /// Mirror of BelowMin beyond the high edge: axis 800 and widget 100 give 450.
            /// </summary>
            public override float GetValue(float axisSize, float widgetSize) { return (axisSize + widgetSize) / 2f; }
        }
    }

    public abstract class UgiScreenPosition
    {
        public abstract Vector2 GetValue(Canvas canvas, RectTransform transform);

        /// <summary>
        /// Canvas size in canvas units is the pixel size divided by scaleFactor; 1600 px at scale 2
        /// gives 800.
        /// </summary>
        protected float GetCanvasWidth(Canvas canvas) { return canvas.pixelRect.width / canvas.scaleFactor; }
        protected float GetCanvasHeight(Canvas canvas) { return canvas.pixelRect.height / canvas.scaleFactor; }

        public class OnCanvas : UgiScreenPosition
        {
            private readonly UgiScreenAxis xAxis, yAxis;

            public OnCanvas(UgiScreenAxis xAxis, UgiScreenAxis yAxis) { this.xAxis = xAxis; this.yAxis = yAxis; }
            /// <summary>
            /// The widget size comes from sizeDelta, which equals the rect size only when its
            /// anchors meet at a single point.
            /// </summary>
            public override Vector2 GetValue(Canvas canvas, RectTransform transform) { return new Vector2(xAxis.GetValue(GetCanvasWidth(canvas), transform.sizeDelta.x), yAxis.GetValue(GetCanvasHeight(canvas), transform.sizeDelta.y)); }
        }

        public class FromWorld : UgiScreenPosition
        {
            private readonly Transform target;

            public FromWorld(Transform target) { this.target = target; }
            /// <summary>
            /// Projects the target through Camera.main into viewport coordinates (0 to 1),
            /// recentres them to -0.5 to 0.5 and scales by the canvas RectTransform size; viewport
            /// x 0.75 on an 800-wide canvas gives 200. The z depth is dropped by the Vector2
            /// conversion.
            /// </summary>
            public override Vector2 GetValue(Canvas canvas, RectTransform transform)
            {
                var pos = Camera.main.WorldToViewportPoint(target.position);

                var rectTransform = canvas.GetComponent<RectTransform>();
                pos.x = (pos.x - 0.5f) * rectTransform.sizeDelta.x;
                pos.y = (pos.y - 0.5f) * rectTransform.sizeDelta.y;

                return pos;
            }
        }
    }

    /// <summary>
    /// Signature shared by update callbacks, OnExit and OnComplete; each receives the Ugi that
    /// raised it.
    /// </summary>
    public delegate void DefaultDelegate(Ugi ugi);
    /// <summary>
    /// Update acts only on Entering, Holding and Exiting; Waiting and Complete do nothing.
    /// </summary>
    private enum State { Waiting, Entering, Holding, Exiting, Complete }
}
