/*
 * Drags an officer token over the 3D board and turns the drop into a game command. OnDrag raycasts
 * from the main camera to the first DraggableOfficerBucket under the pointer and sets its
 * Targetted flag, clearing it on the bucket left behind; lastTargettedBucket carries that choice
 * between events. OnDragClone sets OfficerIndex from a location name on the source object, and
 * OnDragFinish climbs from the hit bucket to its Location and sends ALLOCATE_OFFICER or
 * OFFICER_DOWN by game phase.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.EventSystems;

public class DraggableOfficerWidget : DraggableCloneWidget {
	public int OfficerIndex;
	
	private DraggableOfficerBucket lastTargettedBucket;
	
	public Sprite NormalSprite;
	public Sprite HighlightedSprite;
	
	public void SetCallbackEvents() {
		onDragCloneExt = OnDragClone;
		onDragEndExt = OnDragFinish;
	}

	protected override void Awake() {
		base.Awake();
		SetCallbackEvents();
	}
	
	public void SetGlowingHighlighted(bool highlighted) {
		var image = GetComponent<UnityEngine.UI.Image>();
		if (highlighted) {
			image.sprite = HighlightedSprite;
		} else {
			image.sprite = NormalSprite;
		}
	}
	
	public override void OnDrag(PointerEventData eventData) {
		base.OnDrag(eventData);
		
		var ray = UnityEngine.Camera.main.ScreenPointToRay(eventData.position);
		
		// RaycastAll hits come in no set order, so any bucket under the pointer may win; with
		// none, FirstOrDefault yields a default hit whose null transform gives null below.
		var hit = Physics.RaycastAll(ray).FirstOrDefault(h => h.transform.GetComponent<DraggableOfficerBucket>() != null);
		Transform newTargettedTransform = hit.transform != null && hit.transform.GetComponent<DraggableOfficerBucket>() != null ? hit.transform : null;
		DraggableOfficerBucket newTargetted = (newTargettedTransform == null ? null : newTargettedTransform.GetComponent<DraggableOfficerBucket>());
		
		// Only a changed target loses its highlight; hovering the same bucket keeps Targetted
		// true.
		if (lastTargettedBucket != newTargetted && lastTargettedBucket != null) {
			lastTargettedBucket.Targetted = false;
			lastTargettedBucket = null;
		}
		if (newTargetted != null) {
			newTargetted.Targetted = true;
		}
		lastTargettedBucket = newTargetted;
	}

	protected virtual void OnDragClone(DraggableCloneWidget source, PointerEventData eventData) {
		var locationName = string.Empty;
		// If both names carry the prefix, the source's own name wins; a parent named prefix +
		// "Dock" gives "Dock", and with no match an empty name is looked up.
		if (source.transform.parent != null && source.transform.parent.name.StartsWith(UnityGameState.OfficersActivePrefix))
			locationName = source.transform.parent.name.Substring(UnityGameState.OfficersActivePrefix.Length);
		if (source.transform.parent != null && source.name.StartsWith(UnityGameState.OfficersActivePrefix))
			locationName = source.name.Substring(UnityGameState.OfficersActivePrefix.Length);
		OfficerIndex = UI.Instance.GameState.GetOfficerIndexForLocation(locationName);
	}
		
	protected virtual void OnDragFinish(PointerEventData eventData) {
		var ray = UnityEngine.Camera.main.ScreenPointToRay(eventData.position);
		
		var hit = Physics.RaycastAll(ray).FirstOrDefault(h => h.transform.GetComponent<DraggableOfficerBucket>() != null);
		Transform hitTransform = hit.transform != null && hit.transform.GetComponent<DraggableOfficerBucket>() != null ? hit.transform : null;
		
		if (lastTargettedBucket != null) {
			lastTargettedBucket.Targetted = false;
			lastTargettedBucket = null;
		}
		
		Location loc = null;
		while (hitTransform != null && (loc = hitTransform.GetComponent<Location>()) == null) {
			hitTransform = hitTransform.parent;
		}
		
		if (loc != null) {
			UnityGameState state = UI.Instance.GameState;
			// The phase is the "phase" text of the first "game" entry in the blackboard state; any
			// other phase sends nothing.
			var phase = (string)((HardCore.Blackboard.Query)state.CurrentState.state["game"]).First().Get<HardCore.Blackboard.Text>("phase");
			if (phase == "officerAssistance") {
				state.SetCommand("ALLOCATE_OFFICER\\" + OfficerIndex + "\\" + loc.name);
			} else if (phase == "officerDown") {
				// The grid index is the location name's first character, so "3East" sends
				// OFFICER_DOWN with 3; a non-digit first character sends no command.
				var gridIndex = -1;
				if (int.TryParse(loc.name[0].ToString(), out gridIndex))
				state.SetCommand("OFFICER_DOWN\\" + OfficerIndex + "\\" + gridIndex);
			}
		}
	}
	
}
