using UnityEngine;
using System.Linq;
using UnityEngine.EventSystems;

/// <summary>
/// The drag handle on a player's bobblehead icon. A clone follows the pointer, the movement bucket
/// under it lights up (telling the game state through DraggableBucket.Targetted), and dropping it
/// there picks that movement while the police may be selected.
/// </summary>
public class DraggableBobbleheadWidget : DraggableCloneWidget {
	private DraggableMovementBucket lastTargettedBucket;

	private bool showMovementOnClick;

	public void SetCallbackEvents() {
		onDragEndExt = OnDragFinish;
	}

	protected override void Awake() {
		base.Awake();
		SetCallbackEvents();
	}

	/// <summary>
	/// Set while the icon's police is selectable; only then does a drop pick a movement.
	/// </summary>
	public void SetShowMovementOnClick(bool show) {
		showMovementOnClick = show;
	}

	public override void OnDrag(PointerEventData eventData) {
		base.OnDrag(eventData);

		// As DraggableOfficerWidget: only one bucket stays lit while dragging.
		var ray = UnityEngine.Camera.main.ScreenPointToRay(eventData.position);
		var hit = Physics.RaycastAll(ray).FirstOrDefault(h => h.transform.GetComponent<DraggableMovementBucket>() != null);
		DraggableMovementBucket newTargetted = hit.transform != null ? hit.transform.GetComponent<DraggableMovementBucket>() : null;

		if (lastTargettedBucket != newTargetted && lastTargettedBucket != null) {
			lastTargettedBucket.Targetted = false;
		}
		if (newTargetted != null) {
			newTargetted.Targetted = true;
		}
		lastTargettedBucket = newTargetted;
	}

	protected virtual void OnDragFinish(PointerEventData eventData) {
		if (lastTargettedBucket == null) {
			return;
		}

		// The movement is picked again while its bucket is still lit, which the game state takes as
		// the choice; then the light goes out with the drop.
		var bucket = lastTargettedBucket;
		lastTargettedBucket = null;
		if (showMovementOnClick) {
			UI.Instance.GameState.MovementSelected(bucket.name, true);
		}
		bucket.Targetted = false;
	}
}
