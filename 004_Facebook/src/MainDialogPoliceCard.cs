/*
 * A police card placed in the main dialog's drop area that can be dragged to another place or
 * dragged out to uncommit it. SetInfo must run before any drag, because it caches the card index,
 * hand index and player id, wires the drag hooks and sets the sprites. At drag end, a drop on a
 * known drop target moves the card into that area's scroll content. A drop on nothing tries the
 * uncommit commands and destroys the card only if one is permitted. The Route methods pass drops
 * on this card to the enclosing area.
 */
using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainDialogPoliceCard : DraggableWidget, IDragDropTarget
{
	[SerializeField]
	private Image cardImage;

	[SerializeField]
	private Image iconImage;

	private Graphic raycastTarget;

	private int cachedHandIndex;

	private int cachedCardIndex;

	private string cachedPlayerId;

	public void SetInfo(Row cardInfo, int handIndex, string playerId)
	{
		// The Number is read as a float and truncated, so 7.0 gives 7.
		this.cachedCardIndex = (int)((float)cardInfo.Get<Number>("index"));
		this.cachedHandIndex = handIndex;
		this.cachedPlayerId = playerId;
		this.raycastTarget = base.GetComponent<Graphic>();
		this.onDragBeginExt = new DraggableWidget.DragDelegate(this.OnDragBegin);
		this.onDragEndExt = new DraggableWidget.DragDelegate(this.OnDragEnd);
		string type = (string)cardInfo.Get<HardCore.Blackboard.Text>("type");
		string icon = (string)cardInfo.Get<HardCore.Blackboard.Text>("icon");
		int iconCount = (int)((float)cardInfo.Get<Number>("iconcount"));
		this.cardImage.sprite = UI.Instance.Assets.GetPoliceCardInfo(type).sprite;
		this.iconImage.sprite = UI.Instance.Assets.GetPoliceCardIconSprite(icon, iconCount);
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
		this.raycastTarget.raycastTarget = false;
		// Unlike the donut, swat and officer cards, this does not open the main dialog drop
		// target.
		base.RectTransform.SetParent(base.GetComponentInParent<MainDialogHandler>().transform, true);
	}

	private void OnDragEnd(PointerEventData eventData)
	{
		this.raycastTarget.raycastTarget = true;
		IDragDropTarget dragDropTarget = null;
		if (eventData.pointerCurrentRaycast.gameObject)
		{
			// Any IDragDropTarget on the hit object counts. The casts below find which kind it is,
			// and a target of any other kind leaves the card under MainDialogHandler.
			dragDropTarget = eventData.pointerCurrentRaycast.gameObject.GetComponent<IDragDropTarget>();
		}
		if (dragDropTarget != null)
		{
			MainDialogDropArea mainDialogDropArea = dragDropTarget as MainDialogDropArea;
			if (mainDialogDropArea && mainDialogDropArea.OnDragDrop(eventData))
			{
				// SetParent appends the card as the last child and keeps its world position.
				base.RectTransform.SetParent(mainDialogDropArea.ScrollRect.content);
			}
			MainDialogPoliceCard mainDialogPoliceCard = dragDropTarget as MainDialogPoliceCard;
			if (mainDialogPoliceCard && mainDialogPoliceCard.OnDragDrop(eventData))
			{
				// Dropping onto a sibling card puts this card in that card's area, appended at the
				// end, not next to the sibling.
				mainDialogDropArea = mainDialogPoliceCard.GetComponentInParent<MainDialogDropArea>();
				base.RectTransform.SetParent(mainDialogDropArea.ScrollRect.content);
			}
			MainDialogDonutCard mainDialogDonutCard = dragDropTarget as MainDialogDonutCard;
			if (mainDialogDonutCard && mainDialogDonutCard.OnDragDrop(eventData))
			{
				mainDialogDropArea = mainDialogDonutCard.GetComponentInParent<MainDialogDropArea>();
				base.RectTransform.SetParent(mainDialogDropArea.ScrollRect.content);
			}
			MainDialogSwatCard mainDialogSwatCard = dragDropTarget as MainDialogSwatCard;
			if (mainDialogSwatCard && mainDialogSwatCard.OnDragDrop(eventData))
			{
				mainDialogDropArea = mainDialogSwatCard.GetComponentInParent<MainDialogDropArea>();
				base.RectTransform.SetParent(mainDialogDropArea.ScrollRect.content);
			}
		}
		else
		{
			// Drop on empty space: try uncommitting as assistance first, then as redirect traffic.
			// If neither is allowed, the card stays under MainDialogHandler.
			UnityGameState gameState = UI.Instance.GameState;
			GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;
			string assistanceCommand = "UNCOMMIT_ASSISTANCE_CARD\\" + this.cachedPlayerId + "\\" + this.cachedHandIndex;
			string redirectCommand = "UNCOMMIT_REDIRECT_TRAFFIC\\" + this.cachedCardIndex;
			if (gameplayScreen.PleaseMayI(assistanceCommand))
			{
				gameState.SetCommand(assistanceCommand);
				// The card is destroyed only after a permitted command has been set.
				UnityEngine.Object.Destroy(base.gameObject);
			}
			else if (gameplayScreen.PleaseMayI(redirectCommand))
			{
				gameState.SetCommand(redirectCommand);
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
	}
}
