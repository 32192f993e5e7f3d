/*
 * Lets a swat card that is already in the main dialog be dragged out again. It is either moved
 * into a ThreeModeDropTarget or withdrawn through MainDialogHandler.RemoveSwat. Awake wires the
 * two drag hooks. The Route methods pass drops that land on this card to the enclosing
 * MainDialogDropArea.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainDialogSwatCard : DraggableWidget, IDragDropTarget
{
	private Graphic raycastTarget;

	private void Awake()
	{
		// Cached so that drag begin and drag end can switch raycasting off and back on.
		this.raycastTarget = base.GetComponent<Graphic>();
		this.onDragBeginExt = new DraggableWidget.DragDelegate(this.OnDragBegin);
		this.onDragEndExt = new DraggableWidget.DragDelegate(this.OnDragEnd);
	}

	public void RouteAddCardToParent(PoliceCardDragGhost card)
	{
		base.GetComponentInParent<MainDialogDropArea>().TryAddCard(card);
	}

	public void RouteAddDonutToParent()
	{
		base.GetComponentInParent<MainDialogDropArea>().TryAddDonut();
	}

	public void RouteAddSwatToParent()
	{
		base.GetComponentInParent<MainDialogDropArea>().TryAddSwat();
	}

	public bool OnDragDrop(PointerEventData eventData)
	{
		return true;
	}

	private void OnDragBegin(PointerEventData eventData)
	{
		// Switched off so the raycast at drag end hits whatever is under the card, not the card
		// itself.
		this.raycastTarget.raycastTarget = false;
		// worldPositionStays is true, so the card leaves the scroll content without jumping on
		// screen.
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
				base.RectTransform.SetParent(component.ContentTransform, false);
			}
		}
		UI.Instance.GameplayScreen.MainDialogHandler.DeactivateMainDialogDropTarget();
		// A drop anywhere other than a ThreeModeDropTarget, including empty space, withdraws the
		// swat card.
		if (withdraw)
		{
			UI.Instance.GameplayScreen.MainDialogHandler.RemoveSwat();
		}
	}
}
