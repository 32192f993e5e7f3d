/*
 * Defines short visual and audio steps that a game plays one after another, each moving through a
 * one-way off, started, complete lifecycle. Start kicks a step off, Update is called while it
 * runs, and End snaps the target to its final pose and cleans up. Timed steps add a tween
 * component to the target whose finished event calls End; per-frame steps (Wait, WaitFor, UTurn's
 * wide turn, Drive) advance in Update and call End themselves. Speeds and turn rates come from the
 * shared IBehaviour passed to every step. UTurn returns its audio lists to the caller through out
 * parameters, and Drive accepts audio sequences of the same type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using UnityEngine;

/// <summary>A visual game action meant to be played by a <see cref="UnityGame"/>.</summary>
/// <remarks>Actions are either played by the server or client to represent
/// either predictive or confirmative animations. Predictive animations should
/// always just use Start(). Confirmative animations should check gameState
/// after creation to determine if Start() or End() are more appropriate.</remarks>
public abstract class UnityGameAction
{
    /// <summary>A delegate returning true when waiting is no longer needed.</summary>
    public delegate bool WaitForDelegate(GameState gameState);
    /// <summary>A delegate creating an overlay to be shown for the duration of a prompt.</summary>
    public delegate Ugi CreateOverlayDelegate(GameState gameState);
    /// <summary>A delegate to be called during overlay tutorial prompts.</summary>
    public delegate void UpdateOverlayDelegate();
    /// <summary>A behaviour interface for managing unit behaviour globally.</summary>
    public interface IBehaviour
    {
        /// <summary>
        /// Several of these speeds are used as divisors in tween durations (distance / FlySpeed,
        /// angle / (180 * UTurnSpeed)); because the math is float, a zero yields an infinite or NaN
        /// duration rather than an exception.
        /// </summary>
        float UTurnSpeed { get; }
        float UTurnStartAngle { get; }
        float DriveSpeed { get; }
        float TurnSpeed { get; }
        float TurnRadius { get; }
        float TurnSlowScale { get; }
        float AngAdjustSpeed { get; }
        float Acceleration { get; }
        float DrivePitchShift { get; }
        float FlySpeed { get; }
        float WidgetSpeed { get; }
        string FindVehicle(Database state, string playerName);
    }

    /// <summary>
    /// IsStarted and IsComplete compare the numeric values, so the order Off &lt; Started &lt;
    /// Complete matters: a completed action also reports IsStarted.
    /// </summary>
    private enum State
    {
        Off = 0,
        Started = 1,
        Complete = 2,
    }

    /// <summary>The behaviour to use for this action.</summary>
    protected readonly IBehaviour behaviour;
    /// <summary>
    /// Starts as Off, the enum's zero value, until Start runs.
    /// </summary>
    private State state;
    /// <summary>True if playing; False if stopped or not yet started.</summary>
    public bool IsStarted => (int)this.state >= (int)State.Started;
    /// <summary>True if finished playing; False if not yet started or still playing.</summary>
    public bool IsComplete => (int)this.state >= (int)State.Complete;

    /// <summary>Create a <see cref="UnityGameAction" /> with a specified behaviour.</summary>
    public UnityGameAction(IBehaviour behaviour)
    {
        this.behaviour = behaviour;
    }

    /// <summary>Start this action; if allowed.</summary>
    /// <remarks>Each subclass should override this and call base.Start() for state transitions.</remarks>
    public virtual void Start()
    {
        // State only moves forward, so calling Start after End leaves the action Complete, and
        // calling Start twice is harmless.
        if ((int)this.state < (int)State.Started)
            this.state = State.Started;
    }

    /// <summary>Update for this action while started; if desired.</summary>
    public virtual void Update()
    {
    }

    /// <summary>End this action; if desired.</summary>
    /// <remarks>Doesn't need to be called if an action is completing on its own, such
    /// as in the context of a game waiting for an action to expire.</remarks>
    public virtual void End()
    {
        // End may be reached more than once (a tween event and an explicit call); the base
        // transition is idempotent, though subclass cleanup after base.End() still runs each time.
        if ((int)this.state < (int)State.Complete)
            this.state = State.Complete;
    }

    /// <summary>Represents a passing of time without animation.</summary>
    public class Wait : UnityGameAction
    {
        private readonly float delay;
        /// <summary>
        /// Set only in Start; before Start it is zero, so an Update before Start ends the wait at
        /// once because Time.time &gt;= 0.
        /// </summary>
        private float endTime;

        public Wait(IBehaviour behaviour, float delay) :
            base(behaviour)
        {
            this.delay = delay;
        }

        public override void Start()
        {
            base.Start();
            // Measured in Unity's scaled game time. A delay of zero or less completes on the first
            // Update.
            this.endTime = Time.time + this.delay;
        }

        public override void Update()
        {
            base.Update();

            // Completion is polled here rather than scheduled, so the wait can overrun by up to
            // one frame.
            if (Time.time >= this.endTime)
                this.End();
        }
    }

    /// <remarks>If no <see cref="WaitForDelegate" /> is defined; this is a no-op. Otherwise
    /// progress is blocked until the delegate returns true.</remarks>
    public class WaitFor : UnityGameAction
    {
        private readonly WaitForDelegate waitFor;
        private readonly GameState gameState;

        public WaitFor(IBehaviour behaviour, GameState gameState, WaitForDelegate waitFor) :
            base(behaviour)
        {
            this.gameState = gameState;
            this.waitFor = waitFor;
        }

        public override void Update()
        {
            base.Update();

            // Polled every Update with the game state captured at construction. A null delegate
            // completes on the first Update. Start does nothing extra, so a true result is only
            // noticed on an Update.
            if (this.waitFor == null || this.waitFor(this.gameState))
                this.End();
        }
    }

    /// <summary>Represents an audible element that has no duration.</summary>
    public class AudioClip : UnityGameAction
    {
        private readonly string audioID;

        public AudioClip(IBehaviour behaviour, string audioID) :
            base(behaviour)
        {
            this.audioID = audioID;
        }

        public override void Start()
        {
            base.Start();

            // A null or empty ID skips playback, but the action still completes immediately, so it
            // never blocks the sequence.
            if (!string.IsNullOrEmpty(this.audioID))
                AudioController.Play(this.audioID);

            // Completes within Start itself; the sound keeps playing independently of this action.
            this.End();
        }
    }

    public class Teleport : UnityGameAction
    {
        private readonly GameObject target;
        private readonly Vector3 destination;

        public Teleport(IBehaviour behaviour, GameObject target, Vector3 destination) :
            base(behaviour)
        {
            this.target = target;
            this.destination = destination;
        }

        public override void Start()
        {
            base.Start();

            // The move happens in End rather than Start, so an End call without Start also places
            // the target at the destination.
            this.End();
        }

        public override void End()
        {
            base.End();

            this.target.transform.position = this.destination;
        }
    }

    public class Fly : UnityGameAction
    {
        private readonly GameObject target;
        private readonly Vector3 destination;
        private TransformTweenPosition position;

        public Fly(IBehaviour behaviour, GameObject target, Vector3 destination) :
            base(behaviour)
        {
            this.target = target;
            this.destination = destination;
        }

        public override void Start()
        {
            base.Start();

            // Adds a fresh tween component to the target each Start; End destroys it again.
            this.position = this.target.AddComponent<TransformTweenPosition>();
            this.position.useWorldPosition = true;
            this.position.SetFromToCurrentValue();
            this.position.to = this.destination;
            var distance = (this.position.to - this.position.from).magnitude;
            // Duration is distance over speed, e.g. 10 units at FlySpeed 5 gives a 2 second
            // flight.
            this.position.duration = distance / this.behaviour.FlySpeed;

            // The tween's finished event drives completion; Update is not overridden.
            this.position.onFinishedEvent.AddListener(this.End);
        }

        public override void End()
        {
            base.End();

            // Snapping here makes an early End land on the exact destination, and removing the
            // tween stops it from moving the target further.
            this.target.transform.position = this.destination;
            UnityEngine.Object.Destroy(this.position);
        }
    }

    /// <summary>The unit turns around to face the specified direction, driving along a curve for wide turns.</summary>
    public class UTurn : UnityGameAction
    {
        /// <summary>
        /// Number of equal steps the wide-turn spin is divided into.
        /// </summary>
        private const int TurnSegments = 4;
        private readonly GameObject target;
        private readonly Vector3 facing;
        /// <summary>
        /// Queue of intermediate rotations for a wide turn; Update consumes it from the front.
        /// </summary>
        private readonly List<Quaternion> turnToFace = new List<Quaternion>();
        /// <summary>
        /// These lists are the same instances returned to the caller via the out parameters, so
        /// they fill only when Start plays the samples.
        /// </summary>
        private readonly List<AudioObject> drivingAudios;
        private readonly List<AudioObject> miscAudios;
        private readonly string[] drivingSamples;
        private readonly string[] miscSamples;
        private TransformTweenRotation tweenRotation;
        private float speed;

        public UTurn(
            IBehaviour behaviour,
            GameObject target,
            Vector3 facing,
            out List<AudioObject> drivingAudios,
            out List<AudioObject> miscAudios,
            string[] drivingSamples = null,
            string[] miscSamples = null) :
            base(behaviour)
        {
            this.target = target;
            this.facing = facing;
            // Both the field and the out parameter refer to one list, so the caller sees sounds
            // added later in Start.
            drivingAudios = this.drivingAudios = new List<AudioObject>();
            miscAudios = this.miscAudios = new List<AudioObject>();
            this.drivingSamples = drivingSamples ?? new string[] {};
            this.miscSamples = miscSamples ?? new string[] {};
        }

        public override void Start()
        {
            base.Start();

            foreach (var sample in this.drivingSamples)
            {
                // Samples that fail to play return null and are left out of the shared lists.
                var audio = AudioController.Play(sample);

                if (audio != null)
                    this.drivingAudios.Add(audio);
            }

            foreach (var sample in this.miscSamples)
            {
                var audio = AudioController.Play(sample);

                if (audio != null)
                    this.miscAudios.Add(audio);
            }

            var faceRotation = Quaternion.LookRotation(this.facing);
            var angle = Quaternion.Angle(this.target.transform.rotation, faceRotation);

            // wide turns swing out first, then curve around in segments
            if (angle > 120f)
            {
                var spinRotation = this.target.transform.rotation;
                // The initial swing is applied relative to the current rotation, in the opposite
                // sense to the segment steps that follow.
                spinRotation *= Quaternion.AngleAxis(this.behaviour.UTurnStartAngle, Vector3.up);
                this.turnToFace.Add(spinRotation);
                var spinAngle = this.behaviour.UTurnStartAngle + angle;

                // Only TurnSegments-1 spin steps are queued; the final segment is replaced by the
                // exact faceRotation so the turn ends precisely aligned.
                for (var i = 0; i < TurnSegments-1; i++)
                {
                    spinRotation *= Quaternion.AngleAxis(-spinAngle / TurnSegments, Vector3.up);
                    this.turnToFace.Add(spinRotation);
                }

                this.turnToFace.Add(faceRotation);
            }
            else
            {
                this.tweenRotation = this.target.AddComponent<TransformTweenRotation>();
                this.tweenRotation.SetFromToCurrentValue();
                this.tweenRotation.to = faceRotation.eulerAngles;
                // Here UTurnSpeed is treated as half-turns per second: a 90 degree turn with
                // UTurnSpeed 0.5 lasts 90 / 90 = 1 second.
                this.tweenRotation.duration = angle / (180 * this.behaviour.UTurnSpeed);
                // In this branch the tween's finished event ends the action, and Update does
                // nothing while the queue is empty.
                this.tweenRotation.onFinishedEvent.AddListener(this.End);
            }
        }

        public override void Update()
        {
            base.Update();

            if (this.turnToFace.Count > 0)
            {
                // Speed ramps toward UTurnSpeed at Acceleration per second, and the unit always
                // drives forward along its current heading, which produces the curved path.
                this.speed = Mathf.MoveTowards(this.speed, this.behaviour.UTurnSpeed, this.behaviour.Acceleration * Time.deltaTime);
                this.target.transform.rotation = Quaternion.RotateTowards(this.target.transform.rotation, 
                    this.turnToFace[0], this.behaviour.AngAdjustSpeed * Time.deltaTime);
                this.target.transform.position += this.target.transform.rotation * Vector3.forward * this.speed * Time.deltaTime;

                // A waypoint counts as reached within 1 degree; removing it makes the next one the
                // turn target.
                if (Quaternion.Angle(this.target.transform.rotation, this.turnToFace[0]) < 1f)
                    this.turnToFace.RemoveAt(0);
            }
            else if (this.tweenRotation == null)
            {
                // Reached only on the wide-turn path, once every waypoint has been consumed.
                this.End();
            }
        }

        public override void End()
        {
            base.End();

            // The final heading is set exactly, whichever path was taken. The audio lists are left
            // playing here.
            this.target.transform.rotation = Quaternion.LookRotation(this.facing);
            UnityEngine.Object.Destroy(this.tweenRotation);
        }
    }

    /// <summary>The unit spins in place to face the specified direction.</summary>
    public class SpinTurn : UnityGameAction
    {
        private readonly GameObject target;
        private readonly Vector3 direction;
        private TransformTweenRotation rotation;

        public SpinTurn(IBehaviour behaviour, GameObject target, Vector3 direction) :
            base(behaviour)
        {
            this.target = target;
            this.direction = direction;
        }

        public override void Start()
        {
            base.Start();

            this.rotation = this.target.AddComponent<TransformTweenRotation>();
            var targetRotation = Quaternion.LookRotation(this.direction);
            this.rotation.SetFromToCurrentValue();
            this.rotation.to = targetRotation.eulerAngles;
            // The angle is taken from the tween's own start value converted back to a quaternion,
            // so the duration matches what the tween will actually rotate.
            var sourceRotation = Quaternion.Euler(this.rotation.from);
            var angle = Quaternion.Angle(sourceRotation, targetRotation);
            // Same half-turns-per-second reading of UTurnSpeed as UTurn: 180 degrees at UTurnSpeed
            // 1 lasts 1 second.
            this.rotation.duration = angle / (180 * this.behaviour.UTurnSpeed);

            this.rotation.onFinishedEvent.AddListener(this.End);
        }

        public override void End()
        {
            base.End();

            this.target.transform.rotation = Quaternion.LookRotation(this.direction);
            UnityEngine.Object.Destroy(this.rotation);
        }
    }

    /// <summary>The unit drives along the specified waypoints, curving through corners.</summary>
    public class Drive : UnityGameAction
    {
        /// <summary>
        /// Distance under which a node counts as reached; it is compared against a squared distance
        /// below.
        /// </summary>
        private const float AtDestination = 0.01f;

        private readonly GameObject target;
        /// <summary>
        /// nodes[0] is taken as the starting point and is never driven to; driving begins at index
        /// 1.
        /// </summary>
        private readonly List<Vector3> nodes;
        private readonly Vector3? endFacing;
        private readonly IEnumerable<AudioObject> drivingAudios;
        private readonly IEnumerable<AudioObject> miscAudios;
        /// <summary>
        /// Index of the node currently being approached.
        /// </summary>
        private int index;
        /// <summary>
        /// Current steering target: either a node or, near a corner, a point blended onto the next
        /// leg. Null means the route is finished.
        /// </summary>
        private Vector3? driveTowards;
        private float speed;

        public Drive(
            IBehaviour behaviour,
            GameObject target,
            List<Vector3> nodes,
            Vector3? endFacing,
            IEnumerable<AudioObject> drivingAudios,
            IEnumerable<AudioObject> miscAudios) :
            base(behaviour)
        {
            this.target = target;
            this.nodes = nodes;
            this.endFacing = endFacing;
            this.drivingAudios = drivingAudios ?? new AudioObject[] {};
            this.miscAudios = miscAudios ?? new AudioObject[] {};
        }

        public override void Start()
        {
            base.Start();

            this.index = 1;

            // With fewer than two nodes driveTowards stays null and the first Update ends the
            // drive.
            if (this.index < this.nodes.Count)
                this.driveTowards = this.nodes[this.index];
        }

        public override void Update()
        {
            base.Update();

            if (this.driveTowards.HasValue)
            {
                // determine straight vs. curve driving
                var location = this.target.transform.position;
                var speed = this.behaviour.DriveSpeed;
                var distance = (this.driveTowards.Value - location).magnitude;
                Quaternion? faceTowardsRot = null;

                // Every node except the last is a corner: inside TurnRadius the target is pulled
                // onto the next leg at turn speed, and inside the wider slow zone the unit only
                // slows down.
                if (index < nodes.Count - 1)
                {
                    if (distance < behaviour.TurnRadius)
                    {
                        // curveFactor grows from 0 at the radius edge to 0.5 at the node, e.g.
                        // TurnRadius 2 and distance 1 give 0.25.
                        var curveFactor = 0.5f * ((behaviour.TurnRadius - distance) / behaviour.TurnRadius);
                        // driveTowards is overwritten, so on later frames the distance is measured
                        // to the blended point, while index still names the corner node.
                        this.driveTowards = BlendNodes(index, index+1, behaviour.TurnRadius, curveFactor);
                        speed = this.behaviour.TurnSpeed;
                    }
                    else if (distance < behaviour.TurnRadius * (1f + behaviour.TurnSlowScale))
                    {
                        // Slow zone example: TurnRadius 2 and TurnSlowScale 0.5 apply turn speed
                        // from 3 units out.
                        speed = this.behaviour.TurnSpeed;
                    }
                }
                else if (distance < this.behaviour.TurnRadius)
                {
                    // On the final leg the target speed falls linearly with distance, e.g. 1 unit
                    // left at TurnRadius 2 gives half of DriveSpeed.
                    speed = distance / this.behaviour.TurnRadius * this.behaviour.DriveSpeed;
                    // This reads endFacing.Value, so the final approach relies on endFacing having
                    // a value once it comes within TurnRadius.
                    faceTowardsRot = Quaternion.LookRotation(this.endFacing.Value);
                }

                // speed up or slowdown toward our target
                this.speed = Mathf.MoveTowards(this.speed, speed, this.behaviour.Acceleration * Time.deltaTime);

                foreach (var drivingAudio in this.drivingAudios)
                {
                    if (drivingAudio != null)
                        drivingAudio.pitch = 1f + (this.speed / this.behaviour.DriveSpeed) * this.behaviour.DrivePitchShift;
                }

                // adjust position toward next node
                location = Vector3.MoveTowards(location, this.driveTowards.Value, this.speed * Time.deltaTime);
                // Position moves toward the steering target by no more than speed times frame
                // time, so it never overshoots.
                this.target.transform.position = location;

                // stop rotating toward target and use the rotation from the end angle
                if (faceTowardsRot.HasValue)
                    this.target.transform.rotation = Quaternion.RotateTowards(this.target.transform.rotation, faceTowardsRot.Value, 
                                                                              this.behaviour.AngAdjustSpeed * Time.deltaTime);
                else
                    this.target.transform.LookAt(this.driveTowards.Value);

                // advance
                if ((location - this.driveTowards.Value).sqrMagnitude < AtDestination * AtDestination)
                {
                    // The final node also requires facing within 1 degree of endFacing before
                    // advancing, so the unit can finish rotating in place.
                    if (!faceTowardsRot.HasValue || Quaternion.Angle(faceTowardsRot.Value, this.target.transform.rotation) < 1f)
                    {
                        this.index += 1;

                        try
                        {
                            // Running past the last node throws, and the catch turns that into
                            // null, which ends the drive on the next Update.
                            this.driveTowards = this.nodes[this.index];
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                            this.driveTowards = null;
                        }
                    }
                }
            }
            else
            {
                this.End();
            }
        }

        public override void End()
        {
            base.End();

            // nope, not safe to call this during io teardown
            if (AudioController.DoesInstanceExist() != null)
            {
                // Union merges the two sequences and drops duplicates, so a sound in both is
                // stopped only once.
                var audios = this.drivingAudios.Union(this.miscAudios);

                // Only looping sounds are stopped, with a 0.1 fade; one-shot sounds are left to
                // finish.
                foreach (var audio in audios.Where(a => a != null && a.audioItem.Loop != AudioItem.LoopMode.DoNotLoop))
                    audio.Stop(0.1f);
            }

            // Snaps to the last node even if End is called early; this requires at least one node.
            this.target.transform.position = this.nodes[this.nodes.Count - 1];

            if (this.endFacing.HasValue)
                this.target.transform.rotation = Quaternion.LookRotation(this.endFacing.Value);
        }

        private Vector3 BlendNodes(int index1, int index2, float blendDist, float blendFactor)
        {
            // Example: node1 (0,0,0), node2 (10,0,0), blendDist 2 and blendFactor 0.25 give
            // blendTarget (4,0,0) and a result of (1,0,0), one unit along the next leg.
            var diff = this.nodes[index2] - this.nodes[index1];
            // The look-ahead is capped at twice the blend distance, or the whole leg if that is
            // shorter.
            var minDist = Mathf.Min(blendDist * 2f, diff.magnitude);
            var blendTarget = this.nodes[index1] + (diff.normalized * minDist);

            // A factor of zero or less returns the corner node itself.
            if (blendFactor <= 0f)
                return this.nodes[index1];

            return this.nodes[index1] * (1f - blendFactor) + blendTarget * blendFactor;
        }
    }

    public class OldDrive : UnityGameAction
    {
        private const float AtDestination = 0.01f;

        private readonly GameObject target;
        private readonly Vector3 destination;
        private TransformTweenPosition position;

        public OldDrive(IBehaviour behaviour, GameObject target, Vector3 destination) :
            base(behaviour)
        {
            this.target = target;
            this.destination = destination;
        }

        public override void Start()
        {
            base.Start();

            this.position = this.target.AddComponent<TransformTweenPosition>();
            this.position.useWorldPosition = true;
            this.position.SetFromToCurrentValue();
            this.position.to = this.destination;
            var distance = (this.position.to - this.position.from).magnitude;
            // Works like Fly but at DriveSpeed, in a straight line with no turning or audio.
            this.position.duration = distance / this.behaviour.DriveSpeed;

            this.position.onFinishedEvent.AddListener(this.End);
        }

        public override void End()
        {
            base.End();

            this.target.transform.position = this.destination;
            UnityEngine.Object.Destroy(this.position);
        }
    }

    public class MoveWidget : UnityGameAction
    {
        private readonly GameObject target;
        private readonly Vector2 screenSrc;
        private readonly Vector2 screenDst;
        private RectTweenPosition position;

        public MoveWidget(IBehaviour behaviour, GameObject target, Vector2 screenSrc, Vector2 screenDst) :
            base(behaviour)
        {
            this.target = target;
            this.screenSrc = screenSrc;
            this.screenDst = screenDst;
        }

        public override void Start()
        {
            base.Start();

            // The tween works in 2D screen coordinates set directly from screenSrc, not from the
            // widget's current position.
            this.position = this.target.AddComponent<RectTweenPosition>();
            this.position.from = this.screenSrc;
            this.position.to = this.screenDst;
            var distance = (this.position.to - this.position.from).magnitude;
            // Duration is screen distance over WidgetSpeed, e.g. 300 units at 600 per second lasts
            // half a second.
            this.position.duration = distance / this.behaviour.WidgetSpeed;

            this.position.onFinishedEvent.AddListener(this.End);
        }

        public override void End()
        {
            base.End();

            ((RectTransform) this.target.transform).anchoredPosition = this.screenDst;
            UnityEngine.Object.Destroy(this.position);
        }
    }

    public class ShowUgi : UnityGameAction
    {
        private readonly RectTransform view;
        private readonly UgiSelection.Data ugiData;
        private readonly Ugi.Display[] displays;
        private Ugi ugi;

        public ShowUgi(IBehaviour behaviour, RectTransform view, UgiSelection.Data ugiData,
                       params Ugi.Display[] displays) :
            base(behaviour)
        {
            this.view = view;
            this.ugiData = ugiData;
            this.displays = displays;
        }

        public override void Start()
        {
            base.Start();

            if (this.ugiData.Ugi != null)
            {
                // A new copy of the referenced prefab's object is made, so each Start shows its
                // own instance.
                this.ugi = UnityEngine.Object.Instantiate(this.ugiData.Ugi.gameObject).GetComponent<Ugi>();
                // The copy's own HoldTime is passed in as the second argument of GetSpecified.
                this.ugi.HoldTime = this.ugiData.GetSpecified(UgiSelection.Specified.HoldTime, this.ugi.HoldTime);
                // The prompt's completion callback ends this action, and End then destroys the
                // copy.
                this.ugi.OnComplete = ugi => this.End();
                this.ugi.Show(this.view, this.displays);
            }
            else
            {
                // Without a prompt to show, the action completes at once so it doesn't block.
                this.End();
            }
        }

        public override void End()
        {
            base.End();

            if (this.ugi != null)
                UnityEngine.Object.Destroy(this.ugi.gameObject);
        }
    }

    public class ShowOverlay : UnityGameAction
    {
        private readonly CreateOverlayDelegate createOverlay;
        private readonly GameState gameState;
        private Ugi ugi;

        public ShowOverlay(IBehaviour behaviour, GameState gameState, CreateOverlayDelegate createOverlay) :
            base(behaviour)
        {
            this.gameState = gameState;
            this.createOverlay = createOverlay;
        }

        public override void Start()
        {
            base.Start();

            if (this.createOverlay != null)
            {
                // The overlay comes from the delegate, evaluated with the game state captured at
                // construction.
                this.ugi = this.createOverlay(this.gameState);
                // Completion is signalled by the overlay's own callback; End does not destroy the
                // overlay.
                this.ugi.OnComplete = ugi => this.End();
                this.ugi.Show();
            }
        }

        public override void Update()
        {
            base.Update();

            // Ugi is a Unity component, so this null check also becomes true once the overlay's
            // object is destroyed; a null delegate likewise completes on the first Update.
            if (this.ugi == null)
                this.End();
        }
    }
}
