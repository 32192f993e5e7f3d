using GaldaTec.RulesEngine;
using Precinct;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class UnityGameEvent
{
    protected readonly Queue<UnityGameAction> actions = new Queue<UnityGameAction>();
    private bool isStarted;
    protected readonly UnityGameAction.IBehaviour behaviour;
    protected readonly GameState gameState;

    // Constructor
    public UnityGameEvent(UnityGameAction.IBehaviour behaviour, GameState gameState)
    {
        this.behaviour = behaviour;
        this.gameState = gameState;
    }

    public bool IsStarted
    {
        get
        {
            return this.isStarted;
        }
    }

    /// <summary>
    /// Returning true means the next event must wait until this one completes; returning false lets
    /// the next event start alongside this one.
    /// </summary>
    public abstract bool IsBlocking(UnityGameEvent next);

    public virtual bool IsComplete
    {
        get
        {
            // An event with no queued actions counts as complete, so an event whose Start queues
            // nothing finishes on its first check.
            return actions.FirstOrDefault(a => !a.IsComplete) == null;
        }
    }

    public virtual void Start()
    {
        isStarted = true;
    }

    public virtual void Update()
    {
        // Finished actions are dropped from the front so only the first unfinished action runs
        // each frame; actions in the queue play strictly one after another.
        while (actions.Count > 0 && actions.Peek().IsComplete)
        {
            actions.Dequeue();
        }
        if (actions.Count > 0)
        {
            var action = actions.Peek();
            if (!action.IsStarted)
            {
                action.Start();
            }
            action.Update();
        }
    }

    /// <summary>
    /// End starts the event first if needed so its actions get queued, then calls End on every
    /// action still queued, including ones never started.
    /// </summary>
    public void End()
    {
        if (!IsStarted)
        {
            Start();
        }
        foreach (var action in actions)
        {
            action.End();
        }
    }

    public delegate void CallbackDelegate(GameState gameState);

    /*
     * Callback is the simplest event class.  Basically, it just calls the callback provided.  Useful if
     * an event is occuring that isn't animated, such as an new ugi overlay appearing.
     */
    public class Callback : UnityGameEvent
    {
        private readonly CallbackDelegate callback;

        public Callback(UnityGameAction.IBehaviour behaviour, GameState state, CallbackDelegate callback)
            : base(behaviour, state)
        {
            this.callback = callback;
        }

        public override void Start()
        {
            base.Start();
            // The callback runs once, when the event starts. No actions are queued, so the event
            // completes right away.
            callback(gameState);
        }

        public override bool IsBlocking(UnityGameEvent next)
        {
            return true;
        }
    }

    /*
     * Wait simply pauses the game's animation until the provided number of seconds have elapsed.
     */
    public class Wait : UnityGameEvent
    {
        private readonly float delay;

        public Wait(UnityGameAction.IBehaviour behaviour, GameState state, float delay)
            : base(behaviour, state)
        {
            this.delay = delay;
        }

        public override bool IsBlocking(UnityGameEvent next)
        {
            return true;
        }
        public override void Start()
        {
            base.Start();
            this.actions.Enqueue(new UnityGameAction.Wait(behaviour, delay));
        }
    }

    /*
     * WaitFor is also a Wait event, but rather than having a delay it has a custom 'wait for' callback.  The game will
     * remain animated until the callback has returned false (instead of true).
     */
    public class WaitFor : UnityGameEvent
    {
        public WaitFor(UnityGameAction.IBehaviour behaviour, GameState state, UnityGameAction.WaitForDelegate waitFor)
            : base(behaviour, state)
        {
            this.waitFor = waitFor;
        }

        public override bool IsBlocking(UnityGameEvent next)
        {
            return true;
        }

        private readonly UnityGameAction.WaitForDelegate waitFor;

        public override void Start()
        {
            base.Start();
            actions.Enqueue(new UnityGameAction.WaitFor(behaviour, gameState, waitFor));
        }
    }

    /*
     * AudioClip event plays an audio sample and pauses the game's animation until the clip is finished.
     */
    public class AudioClip : UnityGameEvent
    {
        private readonly string audioID;

        public AudioClip(UnityGameAction.IBehaviour behaviour, GameState state, string audioID)
            : base(behaviour, state)
        {
            this.audioID = audioID;
        }

        public override bool IsBlocking(UnityGameEvent next)
        {
            return true;
        }

        public override void Start()
        {
            base.Start();
            this.actions.Enqueue(new UnityGameAction.AudioClip(behaviour, audioID));
        }
    }

    /*
     * Drive event allows you to change the position of some "Unity thing" - like a person or a vehicle - from its current
     * location to the destination.  It makes some attempt to drive the car safely - that is, it will use the
     * minimal set of locations as a guide for the person or car to follow, and will pause the game for u-turns.
     */
    public class Drive : UnityGameEvent
    {
        private readonly GameObject target;
        private readonly LocationManager locationManager;
        private readonly string destination;
        private readonly string[] drivingSamples;
        private readonly string[] miscSamples;
        private readonly string[] additionalNodes;
        private readonly UnityGameEvent.Drive waitToStart;

        public Drive(UnityGameAction.IBehaviour behaviour, GameState state, LocationManager locationManager, GameObject target, string destination, string[] drivingSamples = null, string[] miscSamples = null, string[] additionalNodes = null, UnityGameEvent.Drive waitToStart = null)
            : base(behaviour, state)
        {
            this.target = target;
            this.locationManager = locationManager;
            this.destination = destination;
            this.drivingSamples = drivingSamples ?? new string[] { };
            this.miscSamples = miscSamples ?? new string[] { };
            this.additionalNodes = additionalNodes;
            this.waitToStart = waitToStart;
        }

        public override bool IsBlocking(UnityGameEvent next)
        {
            // Only a Drive of a different target may run alongside this Drive; any other event, or
            // a Drive of the same object, waits.
            return !(next is Drive) || ((Drive)next).target == this.target;
        }

        public override void Start()
        {
            base.Start();
            var initLocationName = behaviour.FindVehicle(gameState.state, target.name);
            // Only the first of the shortest routes is used. When there is none, no points are
            // gathered, and the event either teleports or does nothing.
            var route = Precinct.Helpers.ShortestRoutes(gameState, initLocationName, destination).FirstOrDefault();
            var points = new List<Vector3>();
            var endDirections = new List<Vector3>();
            if (route != null)
            {
                // The route is reversed so it runs from the start location to the destination;
                // Move below walks it backwards for the same reason.
                route.Reverse();
                for (var i = 1; i < route.Count; i++)
                {
                    var prevRow = route[i - 1];
                    var curRow = route[i];

                    if (i == 1)
                    {
                        // The object is first placed at its own slot in the start location, then
                        // its path goes through the intersections shared by each pair of
                        // neighbouring locations.
                        var prevPos = locationManager[prevRow.Get<HardCore.Blackboard.Text>("name")][target.name].position;
                        actions.Enqueue(new UnityGameAction.Teleport(behaviour, target, prevPos));
                        if (waitToStart != null)
                        {
                            // When chained to another Drive, this one holds until that Drive has
                            // no UTurn left in its queue, then waits a further 0.6 seconds before
                            // moving.
                            actions.Enqueue(new UnityGameAction.WaitFor(behaviour, gameState,
                                (state) => !waitToStart.IsUTurning));
                            actions.Enqueue(new UnityGameAction.Wait(behaviour, 0.6f));
                        }
                        points.Add(prevPos);
                    }

                    var intersections1 = (List<HardCore.Blackboard.Row>)prevRow.Get<HardCore.Blackboard.Group<HardCore.Blackboard.Row>>("intersections");
                    var intersections2 = (List<HardCore.Blackboard.Row>)curRow.Get<HardCore.Blackboard.Group<HardCore.Blackboard.Row>>("intersections");
                    // Neighbouring locations on a route must share at least one intersection;
                    // First throws if they share none.
                    var sharedRow = intersections1.Intersect(intersections2).First();
                    var pos = locationManager[sharedRow.Get<HardCore.Blackboard.Text>("name")][string.Empty].position;
                    points.Add(pos);

                    if (i >= route.Count - 1)
                    {
                        // Extra nodes replace the object's own slot at the destination, and the
                        // last node's facing supplies the candidate end directions.
                        if (additionalNodes != null && additionalNodes.Length > 0)
                        {
                            // If every additional node were absent, lastNode would stay null here;
                            // the length check means at least one node is looked up.
                            Transform lastNode = null;
                            foreach (var node in additionalNodes)
                            {
                                lastNode = locationManager[node][string.Empty];
                                points.Add(lastNode.position);
                            }
                            endDirections.Add(lastNode.rotation * Vector3.forward);
                            endDirections.Add(lastNode.rotation * Vector3.back);
                        }
                        else
                        {
                            var curPos = locationManager[curRow.Get<HardCore.Blackboard.Text>("name")][target.name];
                            points.Add(curPos.position);
                            endDirections.Add(curPos.rotation * Vector3.forward);
                            endDirections.Add(curPos.rotation * Vector3.back);
                        }
                    }
                }

                // Remove points that won't result in a turning angle of at least 45 degrees (it causes odd behavior with sharp turns)
                for (var i = 1; i < points.Count - 1; i++)
                {
                    var delta = points[i] - points[i - 1];
                    var nextDelta = points[i + 1] - points[i];
                    var angle = Vector3.Angle(delta, nextDelta);
                    if (angle < 45)
                    {
                        points.RemoveAt(i);
                        i--;
                    }
                }

                var endDirection = points.Count > 1 ? points[points.Count - 1] - points[points.Count - 2] : Vector3.forward;
                // Of the two facings, forward and back, the one closest to the final approach
                // direction sorts first, so the object stops facing the way it arrived. For
                // example, arriving heading east against a slot that faces west picks back.
                endDirections.Sort((v1, v2) =>
                {
                    var d1 = Vector3.Angle(v1, endDirection);
                    var d2 = Vector3.Angle(v2, endDirection);
                    return d1 < d2 ? -1 : d1 > d2 ? 1 : 0;
                });
            }

            // Driving Action
            if (points.Count > 1)
            {
                // The UTurn faces the object along its first leg; its out lists of audio are
                // handed on to the Drive action that follows.
                var d = (points[1] - points[0]).normalized;

                List<AudioObject> uTurnStartAudios, uTurnEndAudios;

                // Turn around
                actions.Enqueue(new UnityGameAction.UTurn(behaviour, target, d, out uTurnStartAudios, out uTurnEndAudios, drivingSamples, miscSamples));
                // Drive the rest of the way
                actions.Enqueue(new UnityGameAction.Drive(behaviour, target, points, endDirections.FirstOrDefault(), uTurnStartAudios, uTurnEndAudios));
            }
            else if (initLocationName != destination)
            {
                var endPos = locationManager[destination][target.name].position;
                actions.Enqueue(new UnityGameAction.Teleport(behaviour, target, endPos));
            }
        }

        public GameObject Target
        {
            get
            {
                return target;
            }
        }

        public bool IsUTurning
        {
            get
            {
                // True while a UTurn action is still queued; finished actions leave the queue in
                // Update, so this turns false once the turn ends.
                return actions.OfType<UnityGameAction.UTurn>().Count() > 0;
            }
        }
    }

    /*
     * Move event allows you to change the position of some "Unity thing" - like a person or a vehicle - from its current
     * location to the destination.  Unlike Drive, this one is a 'safe' driver, meaning it will move cars around very carefully.
     */
    public class Move : UnityGameEvent
    {
        private readonly GameObject target;
        private readonly LocationManager locationManager;
        private readonly string destination;
        private readonly float delay;

        public Move(UnityGameAction.IBehaviour behaviour, GameState state, LocationManager locationManager, GameObject target, string destination, float delay = 0)
            : base(behaviour, state)
        {
            this.target = target;
            this.locationManager = locationManager;
            this.destination = destination;
            this.delay = delay;
        }

        public override bool IsBlocking(UnityGameEvent next)
        {
            return !(next is Drive);
        }

        public override void Start()
        {
            base.Start();
            var initLocationName = behaviour.FindVehicle(gameState.state, target.name);
            // Unlike Drive, a missing route throws here. The route is walked from its last row to
            // its first, so its last row is the start.
            var route = Precinct.Helpers.ShortestRoutes(gameState, initLocationName, destination).First();
            var curPos = target.transform.position;
            for (var i = route.Count - 1; i >= 1; i--)
            {
                var prevRow = route[i];
                var curRow = route[i - 1];

                if (i == route.Count - 1)
                {
                    curPos = locationManager[prevRow.Get<HardCore.Blackboard.Text>("name")][target.name].position;
                    actions.Enqueue(new UnityGameAction.Teleport(behaviour, target, curPos));
                    if (delay > 0)
                    {
                        actions.Enqueue(new UnityGameAction.Wait(behaviour, delay));
                    }
                }
                var intersections1 = (List<HardCore.Blackboard.Row>)prevRow.Get<HardCore.Blackboard.Group<HardCore.Blackboard.Row>>("intersections");
                var intersections2 = (List<HardCore.Blackboard.Row>)curRow.Get<HardCore.Blackboard.Group<HardCore.Blackboard.Row>>("intersections");
                var sharedRow = intersections1.Intersect(intersections2).First();
                var pos = locationManager[sharedRow.Get<HardCore.Blackboard.Text>("name")][string.Empty].position;
                // Each leg turns in place first and then drives straight, so the object never
                // turns while moving.
                var d = (pos - curPos).normalized;
                actions.Enqueue(new UnityGameAction.SpinTurn(behaviour, target, d));
                actions.Enqueue(new UnityGameAction.OldDrive(behaviour, target, pos));

                if (i == 1)
                {
                    var finalPos = locationManager[curRow.Get<HardCore.Blackboard.Text>("name")][target.name].position;
                    var d2 = (finalPos - pos).normalized;
                    // After reaching its slot the object turns toward the centre point of the
                    // destination, the entry keyed by the empty name.
                    var finalPos2 = locationManager[curRow.Get<HardCore.Blackboard.Text>("name")][string.Empty].position;
                    var d3 = (finalPos2 - pos).normalized;
                    actions.Enqueue(new UnityGameAction.SpinTurn(behaviour, target, d2));
                    actions.Enqueue(new UnityGameAction.OldDrive(behaviour, target, finalPos));
                    actions.Enqueue(new UnityGameAction.SpinTurn(behaviour, target, d3));
                }
                else
                {
                    // curPos is only carried forward between legs; on the last leg the direction
                    // comes from the shared intersection instead.
                    curPos = pos;
                }
            }
        }
    }

    /*
     * Fly event is like Drive, in that it's not a 'safe' move (the assumption being that you're flying over the congested areas of the
     * game board).  Rather than moving in a polyline over a series of locations, it only determines the destination and
     * guides the "Unity thing" from its source to that position.
     */
    public class Fly : UnityGameEvent
    {
        private readonly GameObject target;
        private readonly LocationManager locationManager;
        private readonly string destination;

        public Fly(UnityGameAction.IBehaviour behaviour, GameState state, LocationManager locationManager, GameObject target, string destination)
            : base(behaviour, state)
        {
            this.target = target;
            this.locationManager = locationManager;
            this.destination = destination;
        }

        public override bool IsBlocking(UnityGameEvent next)
        {
            // Like Move and Teleport, this lets only a following Drive run alongside it.
            return !(next is Drive);
        }

        public override void Start()
        {
            base.Start();
            var soloPos = locationManager[this.destination][target.name].position;
            this.actions.Enqueue(new UnityGameAction.Fly(behaviour, target, soloPos));
        }
    }

    /*
     * Teleport event is used to move a "Unity thing" (such as a player, character, or vehicle) from its current location
     * to its destination.  The 'teleport' occurs immediately, and the value returns true for IsComplete as soon as the
     * teleport has occurred.
     */
    public class Teleport : UnityGameEvent
    {
        private readonly GameObject target;
        private readonly LocationManager locationManager;
        private readonly string destination;

        public Teleport(UnityGameAction.IBehaviour behaviour, GameState state, LocationManager locationManager, GameObject target, string destination)
            : base(behaviour, state)
        {
            this.target = target;
            this.locationManager = locationManager;
            this.destination = destination;
        }

        public override bool IsBlocking(UnityGameEvent next)
        {
            return !(next is Drive);
        }

        public override void Start()
        {
            base.Start();
            var destpos = locationManager[this.destination][target.name].position;
            this.actions.Enqueue(new UnityGameAction.Teleport(behaviour, target, destpos));
        }
    }

    /*
     * MoveWidget event is used to move a UI element (probably a location) on the 2D UI frame of reference.  The intention of
     * this event is to allow visual depictions of phrases like "X follows Y to Z."
     */
    public class MoveWidget : UnityGameEvent
    {
        public enum TargetSupply
        {
            Scene,
            Prefab
        }

        private const float MinMovePixels = 4;
        private readonly RectTransform placeAfter;
        private readonly RectTransform nullWidget;
        private readonly GameObject target;
        private readonly TargetSupply supply;
        private readonly LocationManager locationManager;
        private readonly string source;
        private readonly string destination;
        private GameObject clone;

        public MoveWidget(UnityGameAction.IBehaviour behaviour, GameState state, RectTransform placeAfter, RectTransform nullWidget, GameObject target, TargetSupply supply, LocationManager locationManager, string source, string destination)
            : base(behaviour, state)
        {
            this.placeAfter = placeAfter;
            this.nullWidget = nullWidget;
            this.target = target;
            this.supply = supply;
            this.locationManager = locationManager;
            this.source = source;
            this.destination = destination;
        }

        public override bool IsBlocking(UnityGameEvent next)
        {
            return true;
        }

        public override void Start()
        {
            base.Start();
            var sourcePos = FindScreenPos(source);
            var destPos = FindScreenPos(destination);
            var deltaPix = sourcePos - destPos;
            // Moves of 4 pixels or less are skipped and no clone is made; comparing squared
            // lengths avoids a square root.
            if (deltaPix.sqrMagnitude > MinMovePixels * MinMovePixels)
            {
                if (this.supply == TargetSupply.Prefab)
                {
                    // A Prefab target is cloned and placed just after placeAfter among its
                    // siblings; a Scene target is moved itself.
                    this.clone = MonoBehaviour.Instantiate(this.target);
                    this.clone.transform.SetParent(placeAfter.parent, false);
                    this.clone.transform.SetSiblingIndex(placeAfter.GetSiblingIndex() + 1);
                }

                this.actions.Enqueue(new UnityGameAction.MoveWidget(behaviour, this.clone ?? this.target, sourcePos, destPos));
            }
        }

        public override void Update()
        {
            base.Update();
            // The clone is destroyed once the queue is empty, which is after the move has ended or
            // when no move was queued.
            if (this.actions.Count <= 0 && this.clone != null)
            {
                MonoBehaviour.Destroy(this.clone);
                this.clone = null;
            }
        }

        private Vector2 FindScreenPos(string locationName)
        {
            Vector2 screenPos;
            try
            {
                var worldPos = this.locationManager[locationName].transform.position;
                screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, worldPos);
            }
            catch (LocationNotFoundException)
            {
                // Use the point of the null widget as a destination.
                screenPos = RectTransformUtility.WorldToScreenPoint(null, nullWidget.transform.position);
            }
            Vector2 localPos;
            var parent = (RectTransform)this.placeAfter.parent;
            // The screen point is turned into local coordinates of placeAfter's parent, the same
            // space the clone lives in.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenPos, null, out localPos);
            return localPos;
        }
    }

    /*
     * ShowUgi event is intended to make Ugi.Display objects visible.  The magic happens in the ShowUgi class - this event
     * just utilizes the class to interact with the UnityGameAction framework.
     */
    public class ShowUgi : UnityGameEvent
    {
        private readonly RectTransform view;
        private readonly UgiSelection.Data ugiData;
        private readonly Ugi.Display[] displays;

        public ShowUgi(UnityGameAction.IBehaviour behaviour, GameState state, RectTransform view, UgiSelection.Data ugiData, params Ugi.Display[] displays)
            : base(behaviour, state)
        {
            this.view = view;
            this.ugiData = ugiData;
            this.displays = displays;
        }

        public override void Start()
        {
            base.Start();

            // When the UGI data names a clip, it plays to the end before the displays are shown,
            // since actions run in order.
            if (!string.IsNullOrEmpty(this.ugiData.AudioClip))
            {
                this.actions.Enqueue(new UnityGameAction.AudioClip(behaviour, this.ugiData.AudioClip));
            }

            this.actions.Enqueue(new UnityGameAction.ShowUgi(behaviour, view, ugiData, displays));
        }

        public override bool IsBlocking(UnityGameEvent next)
        {
            return true;
        }
    }

    /*
     * ShowOverlay event is used to implement new "pages" in the game board UGI.  It is very similar to the ShowUgi event,
     * except that it deals with 2D overlays.
     */
    public class ShowOverlay : UnityGameEvent
    {
        private readonly string audioID;
        private readonly UnityGameAction.CreateOverlayDelegate createOverlay;

        public ShowOverlay(UnityGameAction.IBehaviour behaviour, GameState state, UnityGameAction.CreateOverlayDelegate createOverlay)
            : this(behaviour, state, null, createOverlay)
        {
        }

        public ShowOverlay(UnityGameAction.IBehaviour behaviour, GameState state, string audioID, UnityGameAction.CreateOverlayDelegate createOverlay)
            : base(behaviour, state)
        {
            this.audioID = audioID;
            this.createOverlay = createOverlay;
        }

        public override void Start()
        {
            base.Start();

            // A null or empty audio ID skips the sound; the short constructor always passes null.
            if (!string.IsNullOrEmpty(audioID))
            {
                this.actions.Enqueue(new UnityGameAction.AudioClip(behaviour, this.audioID));
            }

            this.actions.Enqueue(new UnityGameAction.ShowOverlay(behaviour, gameState, createOverlay));
        }

        public override bool IsBlocking(UnityGameEvent next)
        {
            return true;
        }
    }
}
