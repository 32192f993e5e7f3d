/*
 * Moves the zoom camera in response to gameplay callbacks. When a drive event for a patrol car
 * starts and no other drive except the escort van's is queued, the camera focuses that car and
 * remembers the event. When that same event ends, focus is dropped, and if the game phase is
 * "move" the view resets. MovementEnded focuses the moved car with automatic release only in the
 * lower half of the zoom range. ActionEnded and ExitGame reset the view, and ActionEndedComplete
 * reports whether that reset is still running.
 */
using System.Linq;

using HardCore.Blackboard;
using GaldaTec.RulesEngine;

using UnityEngine;

[RequireComponent(typeof(ZoomCameraController))]
public class GameplayCameraController : MonoBehaviour {
	
	ZoomCameraController zoomCamera;
	UnityGameEvent focusEvent;

	public GameplayCameraController() {}

	public bool ActionEndedComplete { get { return !this.zoomCamera.IsResettingView; } }

	public void OnGameEventStarted (UnityGameState unityState, UnityGameEvent ev, System.Collections.Generic.IEnumerable<UnityGameEvent> eventQueue, GameState endState) {
		// A non-null focusEvent blocks any second focus until the first event ends.
		if( ev is UnityGameEvent.Drive && this.focusEvent == null ) {
			UnityGameEvent.Drive dr = (UnityGameEvent.Drive)ev;
			if( unityState.IsPatrolCar(dr.Target) ) {
				//Make sure there are no other drives going on
				var missing = eventQueue.FirstOrDefault( e => { UnityGameEvent.Drive d = (e == ev) ? null : e as UnityGameEvent.Drive; return d != null && d.Target.name != UnityGameState.EscortVanName; } );
				if( missing == null ) {
					this.focusEvent = ev;
					this.zoomCamera.Focus = ((UnityGameEvent.Drive)ev).Target;
				}
			}
		}
	}

	public void OnGameEventEnded (UnityGameState unityState, UnityGameEvent ev, System.Collections.Generic.IEnumerable<UnityGameEvent> eventQueue, GameState endState) {
		// Only the event that took focus releases it, so other drive events ending leave the
		// camera alone.
		if( ev == this.focusEvent ) {
			this.focusEvent = null;
			this.zoomCamera.Focus = null;
			string phase = endState.state["game"].First().Get<HardCore.Blackboard.Text>("phase");
			if( phase == "move" ) {
				//After movement Attempt, Reset view
				this.zoomCamera.ResetView();
			}
		}
	}

	public void MovementEnded (UnityGameState unityState, GameObject currentPlayerCar) {
		// ReleaseFocusWhenComplete lets the zoom controller drop this focus on its own once pan
		// and zoom arrive.
		if( this.zoomCamera.Zoom < 0.5f ) {
			//If we didn't move much, focus on the moved car
			this.zoomCamera.Focus = currentPlayerCar;
			this.zoomCamera.ReleaseFocusWhenComplete = true;
		}
	}

	public void ActionEnded (UnityGameState unityState) {
		this.zoomCamera.ResetView();
	}

	public void ExitGame () {
		zoomCamera.ResetView();
	}

	void Awake () {
		this.zoomCamera = GetComponent<ZoomCameraController>();
	}
	void Start () {}
	void Update () {}

}
