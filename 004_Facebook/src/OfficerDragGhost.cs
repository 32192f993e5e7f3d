/*
 * The temporary officer image created by MainDialogOfficerWidget and driven by the drag events it
 * forwards. Starting a drag switches off its raycasting and opens the main dialog drop target.
 * Ending the drag adds an officer to any ThreeModeDropTarget under the pointer, closes the target
 * and always destroys the ghost.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OfficerDragGhost : DraggableWidget, IEventSystemHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
	private Graphic raycastTarget;

	public override void OnBeginDrag(PointerEventData eventData)
	{
		base.OnBeginDrag(eventData);
		// Looked up here rather than in Awake, so OnEndDrag depends on OnBeginDrag having run
		// first.
		this.raycastTarget = base.GetComponent<Graphic>();
		this.raycastTarget.raycastTarget = false;
		UI.Instance.GameplayScreen.MainDialogHandler.ActivateMainDialogDropTarget();
	}

	public override void OnDrag(PointerEventData eventData)
	{
		base.OnDrag(eventData);
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		base.OnEndDrag(eventData);
		this.raycastTarget.raycastTarget = true;
		if (eventData.pointerCurrentRaycast.gameObject)
		{
			ThreeModeDropTarget component = eventData.pointerCurrentRaycast.gameObject.GetComponent<ThreeModeDropTarget>();
			if (component)
			{
				component.AddOfficer();
			}
		}
		UI.Instance.GameplayScreen.MainDialogHandler.DeactivateMainDialogDropTarget();
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
