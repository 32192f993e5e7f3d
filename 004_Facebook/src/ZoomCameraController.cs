/*
 * Places this camera by blending between two reference cameras, Camera1 and Camera2, using a Zoom
 * value in 0..1, then offsets it by a Pan measured in normalized -1..1 board units. Each Update
 * runs focus handling, then input (two-finger pinch zoom and drags that start on the "Board"
 * layer), then pan-target bookkeeping, then the zoom spring and the pan springs. LateUpdate turns
 * Zoom and Pan into the camera's position, rotation and field of view. A Focus object overrides
 * input: zoom springs to 1 and pan springs toward the focus, and the focus can optionally be
 * released once both arrive. ResetView springs zoom to 0 and pan to the origin.
 */
using System;

using HardCore;

using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Camera))]
public class ZoomCameraController : MonoBehaviour, CameraAutoScroll.IHandler {
	/// <summary>
	/// Off leaves the pan unlimited. Spring lets the pan go past ±1 with growing resistance up to
	/// DragOvershoot further, then springs it back. Absolute uses zero overshoot, so the pan stops
	/// at ±1.
	/// </summary>
	public enum Bounding {
		Off = 0,
		Spring = 0x1,
		Absolute = 0x2,
	}
	/// <summary>
	/// Active makes UpdateVerticalSpring move Zoom toward springTarget, and the state returns to
	/// Off on arrival.
	/// </summary>
	public enum SpringState {
		Off,
		Waiting,
		Active,
	}
	/// <summary>
	/// Records the last pinch direction, which biases where ActivateSpring snaps the zoom once a
	/// pinch ends.
	/// </summary>
	public enum ZoomDirection {
		Out,
		In,
	}

	[System.Serializable]
	public struct MinMaxRect {
		public float xMin;
		public float xMax;
		public float yMin;
		public float yMax;
		public MinMaxRect(float xMin, float xMax, float yMin, float yMax) {
			this.xMin = xMin;
			this.xMax = xMax;
			this.yMin = yMin;
			this.yMax = yMax;
		}
		public float w { get { return xMax - xMin; } }
		public float h { get { return yMax - yMin; } }
		/// <summary>
		/// Maps a point in -1..1 onto the rectangle, where -1 is the min edge, 0 the centre and +1
		/// the max edge. For example, with xMin -4, xMax 4 and x 0.5, the result is -4 + 0.75*8 =
		/// 2.
		/// </summary>
		public Vector2 Point(Vector2 normalized) {
			return new Vector2(
				xMin + (normalized.x + 1.0f) / 2.0f * w,
				yMin + (normalized.y + 1.0f) / 2.0f * h );
		}
	}

	/// <summary>
	/// Turns two touch positions into zoom deltas. Nothing is reported until the estimated pinch
	/// exceeds the trigger; after that, each Update passes the change in magnitude since the
	/// previous call to onPinch.
	/// </summary>
	class PinchTracker {
		protected readonly float trigger;
		protected readonly Action<float> onPinch;
		/// <summary>
		/// Screen.dpi is used only when it falls between 25 and 1000, otherwise 150, so pinch
		/// magnitude is measured roughly in inches of finger spread.
		/// </summary>
		protected static readonly float sReasonableDpi;
		protected Vector2 startTouch1;
		protected Vector2 startTouch2;
		protected bool triggered;
		protected float magnitude;
		public PinchTracker(float trigger, Action<float> onPinch, Vector2 touch1, Vector2 touch2) {
			this.trigger = trigger;
			this.onPinch = onPinch;
			this.startTouch1 = touch1;
			this.startTouch2 = touch2;
			HardCore.Debug.Assert(this.onPinch != null, delegate() { return string.Format("{0} -> Null onPinch callback!", GetType().FullName); });
		}
		static PinchTracker() {
			sReasonableDpi = (Screen.dpi >= 25.0f && Screen.dpi <= 1000.0f) ? Screen.dpi : 150.0f;
		}

		public virtual void Update(Vector2 touch1, Vector2 touch2) {
			Vector2 touch1Vec = touch1 - this.startTouch1;
			Vector2 touch2Vec = touch2 - this.startTouch2;
			float magnitude = 0.0f;
			// The dot product is -1 when the fingers move in opposite directions. Negated, floored
			// at 0 and square-rooted, it gives a weight of 1 for opposite motion and 0 for
			// perpendicular or parallel motion, so a two-finger drag does not zoom.
			magnitude = Mathf.Max( -Vector3.Dot(touch1Vec.normalized, touch2Vec.normalized), 0.0f );
			magnitude = Mathf.Sqrt(magnitude);
			float startDiff = (this.startTouch2 - this.startTouch1).magnitude;
			float currDiff = (touch2 - touch1).magnitude;
			// Example: the spread grows from 300 to 600 pixels at 150 dpi with opposite motion,
			// giving +2. Positive means spreading, which OnPinch treats as zooming in.
			magnitude = magnitude * (currDiff - startDiff) / sReasonableDpi;
			
			if( !this.triggered ) {
				if( Mathf.Abs(magnitude) > Mathf.Abs(this.trigger) ) {
					this.triggered = true;
					// Re-anchoring restarts the magnitude near 0, so the distance travelled to
					// reach the trigger is not applied as zoom.
					this.startTouch1 = touch1;
					this.startTouch2 = touch2;
				}
			} else {
				float delta = magnitude - this.magnitude;
				this.magnitude = magnitude;
				if( delta != 0.0f && this.onPinch != null ) {
					this.onPinch(delta);
				}
			}
			HardCore.Debug.Log (Precinct.Channels.Camera, delegate () {
				return string.Format("Pinching dir1 {0} and dir2 {1}, diff {2} to {3} gives triggered {4} and magnitude {5}!",
					touch1Vec.normalized.ToString("0.0"),
					touch2Vec.normalized.ToString("0.0"),
					startDiff,
					currDiff,
					this.triggered,
					magnitude );
			} );
		}
	}

	[Range(0.0f,10.0f)]
	public float ZoomPinchTrigger = 2.0f;
	[Range(0.0f,10.0f)]
	public float ZoomPinchScale = 1.0f;
	[Range(0.0f,0.5f)]
	public float ZoomDirectionBias = 0.2f;
	[Range(0.0f,5.0f)]
	public float ZoomSpringStrength = 1.0f;
	public Camera Camera1;
	public Camera Camera2;
	/// <summary>
	/// Values of ±1 are the edges of dragBounds. Beyond ±1, UpdateHorizontalSpring pulls the pan
	/// back whenever no drag or target is active.
	/// </summary>
	public Vector2 Pan = new Vector2( 0.0f, 0.0f );
	public Bounding DragBounding = Bounding.Spring;
	/// <summary>
	/// World x/z half-extents of the pan area at Zoom 1, centred on Camera2; DragSizeHigh is the
	/// equivalent at Zoom 0, centred on Camera1.
	/// </summary>
	public Vector2 DragSizeLow = new Vector2( 6.50f, 4.75f );
	[Range(0.0f,10.0f)]
	public float DragAspectAdjLow = 3.25f;
	public Vector2 DragSizeHigh = new Vector2( 3.0f, 2.5f );
	[Range(0.0f,10.0f)]
	public float DragAspectAdjHigh = 6.0f;
	[Range(0.0f,5.0f)]
	public float DragMinWidth = 1.0f;
	[Range(0.0f,5.0f)]
	public float DragOvershoot = 1.0f;
	[Range(0.0f,5.0f)]
	public float DragSpringStrength = 1.0f;
	[Range(0.0f,1.0f)]
	public float Zoom;
	public GameObject Focus;
	[Range(0.0f,5.0f)]
	public float FocusSpringStrength = 1.0f;
	public bool TestPinches;

	/// <summary>
	/// Read from build info at Start; when true, the on-screen debug text is skipped.
	/// </summary>
	bool release;
	bool releaseFocusWhenComplete;

	Camera target;

	/// <summary>
	/// The pan that places Focus within the blended bounds, recomputed in each UpdateState; null
	/// when there is no Focus.
	/// </summary>
	Vector2? focusPan;
	/// <summary>
	/// Target set by ResetView. It is cleared once Pan arrives, or by UpdateFocus whenever a Focus
	/// exists.
	/// </summary>
	Vector2? resetPan;

	ZoomDirection zoomLastDirection = ZoomDirection.Out;
	SpringState zoomSpring = SpringState.Off;
	float springTarget;

	/// <summary>
	/// Screen position from the previous drag frame; a non-null value means a drag is in progress.
	/// </summary>
	Vector3? dragLast;
	/// <summary>
	/// Set in LateUpdate and read by the next frame's drag code to convert world distance into pan
	/// units.
	/// </summary>
	MinMaxRect dragBounds;

	PinchTracker pinchTracker;

	public ZoomCameraController() {}

	// Allows this object to install itself as a handler with the camera-autoscroll
	void CameraAutoScroll.IHandler.ApplyScroll(Vector2 dir) {
		// The direction is negated before being applied, and it passes through the same bounding
		// as a drag.
		this.ApplyPanDelta(-dir);
	}

	public bool ReleaseFocusWhenComplete {
		get { return this.releaseFocusWhenComplete; }
		set { this.releaseFocusWhenComplete = value; }
	}

	/// <summary>
	/// Clearing Focus is required here, because UpdateFocus discards resetPan while any Focus is
	/// set.
	/// </summary>
	public void ResetView() {
		this.springTarget = 0.0f;
		this.zoomSpring = SpringState.Active;
		this.releaseFocusWhenComplete = false;
		this.Focus = null;
		this.resetPan = Vector2.zero;
	}

	/// <summary>
	/// True only while the zoom spring is running, Zoom is above 0, and a reset pan has not yet
	/// been reached.
	/// </summary>
	public bool IsResettingView { get {
			return this.Zoom > 0.0f &&
			this.zoomSpring == SpringState.Active &&
			this.resetPan != null && !this.IsAtPan((Vector2)this.resetPan);
	}}

	void Awake () {
		this.target = GetComponent<Camera>();
	}

	void Start () {
		//Ignore any errors, because this is for safety only, and at that point in the order of execution the build info will not have finished being built.
		HardCoreBuildInfo buildInfo = HelperExtensions.FindFirstSceneObject<HardCoreBuildInfo>();
		if( buildInfo != null ) {
			try {
				release = buildInfo.Get<bool>("JenkinsInfo","Release");
			} catch( System.NullReferenceException ) {
			}
		}
	}

	/// <summary>
	/// Focus is handled before input so a released focus frees input in the same frame. The springs
	/// run last so they use this frame's focusPan.
	/// </summary>
	void Update () {
		this.UpdateFocus();
		this.UpdateInput();
		this.UpdateState();
		this.UpdateVerticalSpring();
		this.UpdateHorizontalSpring();
	}

	/// <summary>
	/// Running in LateUpdate places the camera after every Update has run, including any that move
	/// the Focus object.
	/// </summary>
	void LateUpdate () {
		this.UpdateCamera();
	}

	/// <summary>
	/// Each enable starts fully zoomed out at Zoom 0 and at the centre.
	/// </summary>
	void OnEnable () {
		this.Pan = Vector2.zero;
		this.Zoom = 0.0f;
	}

	void OnDisable () {
		// A pending focus or reset target is applied immediately, so the pan is not left partway
		// through its spring.
		Vector2? pan = this.focusPan != null ? this.focusPan : this.resetPan;
		if( pan != null ) {
			this.Pan = (Vector2)pan;
		}
		this.focusPan = null;
		this.resetPan = null;
	}

	void ActivateSpring() {
		this.zoomSpring = SpringState.Active;
		float bias = ( this.zoomLastDirection == ZoomDirection.In ) ? this.ZoomDirectionBias : -this.ZoomDirectionBias;
		// Snaps to whichever end is nearer, biased toward the last pinch. With bias 0.2 and Zoom
		// 0.35, zooming in gives 0.55 > 0.5, so the target is 1; zooming out gives 0.15, so the
		// target is 0.
		this.springTarget = this.Zoom + bias > 0.5f ? 1.0f : 0.0f;
	}

	void UpdateFocus() {
		if( this.Focus != null ) {
			this.resetPan = null;
			// Release requires all of the following: the flag is set, the zoom spring has stopped
			// within 0.01 of its target, and Pan is at focusPan. Here focusPan is the value from
			// the previous frame's UpdateState.
			if( this.releaseFocusWhenComplete && this.zoomSpring == SpringState.Off && Mathf.Abs( this.Zoom - this.springTarget) < 0.01f && this.focusPan != null && this.IsAtPan( (Vector2)this.focusPan ) ) {
				this.releaseFocusWhenComplete = false;
				this.Focus = null;
			}
		}
	}

	void UpdateInput() {
		this.UpdateInputZooming();
		this.UpdateInputDragActive();
		this.UpdateInputDragControl();
	}

	void UpdateInputZooming() {
		if( this.Focus != null ) {
			if( this.releaseFocusWhenComplete && this.zoomSpring == SpringState.Off && this.focusPan != null && this.IsAtPan( (Vector2)this.focusPan ) ) {
				//For unfocusing, allow auto-queue to complete auto-pan
				this.Focus = null;
			} else {
				// In every other focused frame, zoom is pulled toward 1 and pinches are ignored.
				this.springTarget = 1.0f;
				this.zoomSpring = SpringState.Active;
			}
		} else if( Input.touchCount == 2 ) {
			//Pinching: Track when a pinch happens (drag slightly, then drag in opposite directions)
			if( this.pinchTracker == null ) {
				//Optional Check to see if the start of the touch is on the board
				if( this.DoesLocationHitBoard( Input.touches[0].position ) && this.DoesLocationHitBoard( Input.touches[1].position ) ) {   
					// A tracker starts only if both touches are on the board. Otherwise each later
					// two-touch frame retries with the current positions.
					this.pinchTracker = new PinchTracker( this.ZoomPinchTrigger, this.OnPinch, Input.touches[0].position, Input.touches[1].position );
				}
			} else {
				this.pinchTracker.Update( Input.touches[0].position, Input.touches[1].position );
			}
		} else if( this.pinchTracker != null ) {
			// Lifting a finger ends the pinch, and the spring snaps Zoom to 0 or 1.
			this.pinchTracker = null;
			this.ActivateSpring();
		}
	}

	/// <summary>
	/// Returns false if pointer 0 is over a UI element. The raycast hits every layer, so any other
	/// collider in front of the board makes the result false.
	/// </summary>
	bool DoesLocationHitBoard(Vector3 location) {
		bool result = false;
		if( !EventSystem.current.IsPointerOverGameObject(0) ) {
			RaycastHit hitInfo;
			Ray ray = target.ScreenPointToRay(location);
			if( Physics.Raycast( ray, out hitInfo ) ) {
				result = hitInfo.collider.gameObject.layer == LayerMask.NameToLayer( "Board" );
			}
		}
		return result;
	}

	void OnPinch(float distance) {
		this.Zoom = Mathf.Clamp01( this.Zoom + distance * ZoomPinchScale );
		// A zero distance keeps the previous direction.
		this.zoomLastDirection = (distance < 0.0f) ? ZoomDirection.Out : ( (distance > 0.0f) ? ZoomDirection.In : this.zoomLastDirection );
		HardCore.Debug.Log( Precinct.Channels.Camera, delegate() { return string.Format( "OnPinch {0} sets zoom to {1} (last dir = {2})", distance, Zoom, this.zoomLastDirection ); } );
	}

	void UpdateInputDragActive() {
		//On debug release, show debug text
		if( !release ) {
			UnityGameState gameState = UnityEngine.Object.FindObjectOfType<UnityGameState>();
			if( gameState != null ) {
				float width = Screen.width;
				float height = Screen.height;
				Rect rect = new Rect( 0.0f, height * 0.46f, width * 0.17f, height * 0.10f );
				if( Input.GetMouseButton(0) ) {
					if( Input.GetMouseButtonDown(0) ) {
						string debug = string.Format( "OnScreen: {0}\nHitBoard: {1}\nTest: {2}",
							new Rect( 0.0f, 0.0f, Screen.width, Screen.height ).Contains( Input.mousePosition ),
							this.DoesLocationHitBoard( Input.mousePosition ),
							this.TestPinches );
						gameState.AddDebugDisplay( rect, debug );
					}
				} else {
					gameState.AddDebugDisplay( rect, null );
				}
			}
		}
		// A drag starts on a fresh press inside the screen that lands on the board, with no Focus
		// set and TestPinches off. It stops on release, a second touch, TestPinches, or a Focus
		// being set.
		if( Input.GetMouseButtonDown(0)
			&& new Rect( 0.0f, 0.0f, Screen.width, Screen.height ).Contains( Input.mousePosition )
			&& this.DoesLocationHitBoard( Input.mousePosition )
			&& this.Focus == null
			&& !this.TestPinches
			) {
			this.StartDrag();
		} else if( Input.GetMouseButtonUp(0) || Input.touchCount > 1 || this.TestPinches || this.Focus != null ) {
			this.StopDrag();
		}
	}

	void UpdateInputDragControl() {
		if( this.dragLast != null ) {
			//We use the multiple RayCasts in order to account for the FoV changing without having to write additional code
			Ray ray1 = target.ScreenPointToRay((Vector3)this.dragLast);
			Ray ray2 = target.ScreenPointToRay(Input.mousePosition);
			// Casting both screen points onto the Board layer converts finger movement into world
			// distance at the current camera view. Because diff is last minus current, the view
			// moves opposite to the finger.
			int lMask = (1<<LayerMask.NameToLayer( "Board" ));
			RaycastHit result1, result2;
			if( Physics.Raycast( ray1, out result1, Mathf.Infinity, lMask ) && Physics.Raycast( ray2, out result2, Mathf.Infinity, lMask ) ) {
				Vector3 diff = result1.point - result2.point;
				diff.y = 0.0f;
				if( diff.sqrMagnitude > 0.0f ) {
					// Pan spans 2 units across the bounds' width, so with w 8 a world move of 2
					// becomes 0.5 of pan. A zero extent gives no pan on that axis.
					Vector2 result = new Vector2( this.dragBounds.w > 0.0f ? diff.x * 2.0f / this.dragBounds.w : 0.0f,
						this.dragBounds.h > 0.0f ? diff.z * 2.0f / this.dragBounds.h : 0.0f
					);
					this.ApplyPanDelta( result );
				}
			}
			// This is updated even when a raycast misses, so movement made off the board is
			// dropped rather than applied later.
			this.dragLast = Input.mousePosition;
		}
	}

	private void ApplyPanDelta( Vector2 panDelta ) {
		Vector2 panEnd = this.Pan + panDelta;
		switch( this.DragBounding ) {
		case Bounding.Spring:
		case Bounding.Absolute:
			//Check if start of drag is outside or end of drag is outside minimum panEnd
			//If the start was outside the panEnd, shorten the drag so the panEnd becomes the start. Then scale the drag using the panEnd bounds
			float overshoot = ( this.DragBounding == Bounding.Spring ) ? this.DragOvershoot : 0.0f;
			// Each call handles one edge, and the overshoot band beyond that edge scales the
			// resistance.
			panEnd.x = ZoomCameraController.DragLimit( panDelta.x, panEnd.x, -1.0f, -1.0f - overshoot, true );
			panEnd.x = ZoomCameraController.DragLimit( panDelta.x, panEnd.x, +1.0f, +1.0f + overshoot, false );
			panEnd.y = ZoomCameraController.DragLimit( panDelta.y, panEnd.y, -1.0f, -1.0f - overshoot, true );
			panEnd.y = ZoomCameraController.DragLimit( panDelta.y, panEnd.y, +1.0f, +1.0f + overshoot, false );
			break;
		}
		this.Pan = panEnd;
	}

	/// <summary>
	/// minBound is the edge at ±1 and maxBound the outer limit of the overshoot band. Past the
	/// edge, the drag is shortened to the part beyond the edge, and that part is taken back in
	/// proportion to how deep into the band the end lies. Example: with overshoot 1, pan -0.8
	/// dragged by -0.6 ends at -1.4; dragDist becomes -0.4 and percent 0.4, so the result is -1.24.
	/// When the two bounds are equal, percent is 1 and the end sits exactly at the edge.
	/// </summary>
	private static float DragLimit( float dragDist, float dragEnd, float minBound, float maxBound, bool lower ) {
		bool pass = false;
		if( lower ) {
			if( dragEnd < minBound ) {
				pass = true;
				if( dragDist < (dragEnd - minBound) ) {
					dragDist = dragEnd - minBound;
				}
			}
		} else {
			if( dragEnd > minBound ) {
				pass = true;
				if( dragDist > (dragEnd - minBound) ) {
					dragDist = dragEnd - minBound;
				}
			}
		}
		if( pass ) {
			float percent = ( maxBound != minBound ) ? Mathf.Clamp01((dragEnd - minBound)/(maxBound - minBound)) : 1.0f;
			dragEnd -= (dragDist * percent);
		}
		return dragEnd;
	}

	void StartDrag() {
		this.dragLast = Input.mousePosition;
	}

	void StopDrag() {
		this.dragLast = null;
	}

	void UpdateState() {
		//Drag Math
		Rect dragBoundsHigh = new Rect( new Vector2( Camera1.transform.position.x - this.DragSizeHigh.x,
			Camera1.transform.position.z - this.DragSizeHigh.y ), this.DragSizeHigh * 2.0f );
		Rect dragBoundsLow = new Rect( new Vector2( Camera2.transform.position.x - this.DragSizeLow.x,
			Camera2.transform.position.z - this.DragSizeLow.y ), this.DragSizeLow * 2.0f );

		//focusPan stuff
		if( this.Focus != null ) {
			// heightBlend places the focus height on the line from Camera1's height (0) to
			// Camera2's (1), without clamping, and blends the two world rectangles accordingly.
			// focusPan is then the focus's x/z position inside that rectangle, mapped to -1..1 and
			// clamped by InverseLerp.
			float heightBlend = InverseLerpWithoutBounds(Camera1.transform.position.y, Camera2.transform.position.y, this.Focus.transform.position.y );
			Rect focusBounds = Rect.MinMaxRect( Mathf.LerpUnclamped(dragBoundsHigh.xMin, dragBoundsLow.xMin, heightBlend),
				Mathf.LerpUnclamped(dragBoundsHigh.yMin, dragBoundsLow.yMin, heightBlend),
				Mathf.LerpUnclamped(dragBoundsHigh.xMax, dragBoundsLow.xMax, heightBlend),
				Mathf.LerpUnclamped(dragBoundsHigh.yMax, dragBoundsLow.yMax, heightBlend));
			this.focusPan = new Vector2(
				Mathf.InverseLerp( focusBounds.xMin, focusBounds.xMax, this.Focus.transform.position.x )*2.0f-1.0f,
				Mathf.InverseLerp( focusBounds.yMin, focusBounds.yMax, this.Focus.transform.position.z )*2.0f-1.0f
			);
		} else {
			this.focusPan = null;
		}
		
		//resetPan stuff
		if( this.resetPan != null && (this.Pan - (Vector2)this.resetPan).sqrMagnitude < 0.0001f ) {
			this.resetPan = null;
		}
	}

	void UpdateVerticalSpring() {
		switch( this.zoomSpring ) {
		case SpringState.Active:
			// Zoom moves by at most ZoomSpringStrength per second, so at strength 1 a full zoom
			// from 0 to 1 takes about one second.
			this.Zoom = Mathf.MoveTowards( this.Zoom, this.springTarget, ZoomSpringStrength * Time.deltaTime);
			if( Mathf.Abs((this.Zoom - this.springTarget)) < 0.01f ) {
				this.Zoom = this.springTarget;
				this.zoomSpring = SpringState.Off;
			}
			break;
		}
	}

	void UpdateHorizontalSpring() {
		// focusPan takes priority over resetPan. Within 0.05 of the target, the pan snaps to it
		// exactly.
		Vector2? pan = this.focusPan != null ? this.focusPan : this.resetPan;
		if( pan != null ) {
			if( this.IsAtPan((Vector2)pan) ) {
				this.Pan = (Vector2)pan;
			} else {
				this.Pan = SpringLerp( this.Pan, (Vector2)pan, FocusSpringStrength, Time.deltaTime);
			}
		} else {
			// With no target and no drag in progress, any axis beyond ±1 springs back to the edge
			// at 20 times DragSpringStrength.
			if( this.dragLast == null ) {
				if( this.Pan.x < -1.0f ) {
					this.Pan.x = SpringLerp(this.Pan.x, -1.0f, DragSpringStrength * 20.0f, Time.deltaTime);
				} else if( this.Pan.x > 1.0f ) {
					this.Pan.x = SpringLerp(this.Pan.x, +1.0f, DragSpringStrength * 20.0f, Time.deltaTime);
				}
				if( this.Pan.y < -1.0f ) {
					this.Pan.y = SpringLerp(this.Pan.y, -1.0f, DragSpringStrength * 20.0f, Time.deltaTime);
				} else if( this.Pan.y > 1.0f ) {
					this.Pan.y = SpringLerp(this.Pan.y, +1.0f, DragSpringStrength * 20.0f, Time.deltaTime);
				}
			}
		}
	}

	void UpdateCamera() {
		//Global Stuff
		float zoomExp = Mathf.SmoothStep(0.0f, 1.0f, this.Zoom);

		float aspect = (float)Screen.width / (float)Screen.height;

		//Drag Bounds
		Vector2 bounds = Vector2.Lerp( this.DragSizeHigh, this.DragSizeLow, zoomExp );
		//extraWidth is our adjustment to the X axis (width) dependant on zoom and aspect ratio (eg. for iPad or iPhone) to prevent seeing outside the play area
		float extraWidth = Mathf.Lerp( this.DragAspectAdjHigh, this.DragAspectAdjLow, zoomExp );
		// Wider screens shrink the pan half-width. At aspect 1.5 and zoomExp 0, 0.5*6.0 = 3 is
		// removed from 3.0, leaving 0, which is then clamped up to DragMinWidth 1.
		bounds.x -= ((aspect-1.0f)*extraWidth);
		bounds.x = Mathf.Max( bounds.x, this.DragMinWidth ); //Clamp drag width
		this.dragBounds = new MinMaxRect( -bounds.x, bounds.x, -bounds.y, bounds.y);
		// This rectangle converts Pan into a world x/z offset that is added to the blended camera
		// position.
		Vector2 bound = this.dragBounds.Point(this.Pan);

		//Seek the target camera offset by the pan (translation)
		this.target.transform.position = Vector3.Lerp( Camera1.transform.position, Camera2.transform.position, zoomExp );
		this.target.transform.position += new Vector3( bound.x, 0.0f, bound.y );
		this.target.transform.rotation = Quaternion.Lerp( Camera1.transform.rotation, Camera2.transform.rotation, zoomExp );
		this.target.fieldOfView = Mathf.Lerp( Camera1.fieldOfView, Camera2.fieldOfView, zoomExp );
	}

	private bool IsAtPan( Vector2 pan ) {
		// A squared distance of 0.0025 means within 0.05 pan units.
		return (pan - this.Pan).sqrMagnitude < 0.0025f;
	}

	private static float SpringLerp( float from, float to, float strength, float deltaTime ) {
		// Advances in 1 ms steps, each closing strength*0.001 of the remaining gap, so the result
		// depends on elapsed time rather than frame rate. Time is capped at 1 s, and under 0.5 ms
		// nothing moves. Example: strength 20 over 16 ms gives 16 steps of 2%, closing about 28%
		// of the gap.
		if( deltaTime > 1.0f ) {
			deltaTime = 1.0f;
		}
		int times = Mathf.RoundToInt( deltaTime * 1000.0f );
		deltaTime = 0.001f * strength;
		for( int i = 0; i < times; i++ ) {
			from = Mathf.Lerp( from, to, deltaTime ); //Clamp01 implied
		}
		return from;
	}

	private static Vector2 SpringLerp( Vector2 from, Vector2 to, float strength, float deltaTime ) {
		// Uses the same stepping as the float version, moving both axes together.
		if( deltaTime > 1.0f ) {
			deltaTime = 1.0f;
		}
		int times = Mathf.RoundToInt( deltaTime * 1000.0f );
		deltaTime = 0.001f * strength;
		for( int i = 0; i < times; i++ ) {
			from = Vector2.Lerp( from, to, deltaTime ); //Clamp01 implied
		}
		return from;
	}

	/// <summary>
	/// Unlike Mathf.InverseLerp, the result is not clamped, so heights outside the two cameras give
	/// values below 0 or above 1.
	/// </summary>
	private static float InverseLerpWithoutBounds(float a, float b, float value) {
		return (value - a) / (b - a);
	}
}
