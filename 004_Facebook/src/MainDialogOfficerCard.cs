/*
 * Lets an officer card that is already in the main dialog be dragged out again. Starting a drag
 * lifts the card under MainDialogHandler with raycasting off and opens the drop target. Ending the
 * drag closes the target, then moves the card into the ThreeModeDropTarget under the pointer. On
 * any other drop the card is withdrawn through RemoveOfficer.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainDialogOfficerCard : DraggableWidget
{
	private Graphic raycastTarget;

	private void Awake()
	{
		this.raycastTarget = base.GetComponent<Graphic>();
		this.onDragBeginExt = new DraggableWidget.DragDelegate(this.OnDragBegin);
		this.onDragEndExt = new DraggableWidget.DragDelegate(this.OnDragEnd);
	}

	private void OnDragBegin(PointerEventData eventData)
	{
		this.raycastTarget.raycastTarget = false;
		base.RectTransform.SetParent(base.GetComponentInParent<MainDialogHandler>().transform, true);
		UI.Instance.GameplayScreen.MainDialogHandler.ActivateMainDialogDropTarget();
	}

	private void OnDragEnd(PointerEventData eventData)
	{
		this.raycastTarget.raycastTarget = true;
		bool withdraw = true;
		if (eventData.pointerCurrentRaycast.gameObject)
		{
			ThreeModeDropTarget component = eventData.pointerCurrentRaycast.gameObject.GetComponent<ThreeModeDropTarget>();
			if (component)
			{
				withdraw = false;
				// worldPositionStays is false, so the card takes the target content's local
				// layout.
				base.RectTransform.SetParent(component.ContentTransform, false);
			}
		}
		UI.Instance.GameplayScreen.MainDialogHandler.DeactivateMainDialogDropTarget();
		if (withdraw)
		{
			UI.Instance.GameplayScreen.MainDialogHandler.RemoveOfficer();
		}
	}
}
