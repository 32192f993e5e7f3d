using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One player's place in the allocate-resources dialog, holding the police card given to them.
/// </summary>
public class AllocateResourcesPlayerDropArea : MonoBehaviour, IDragDropTarget
{
	[SerializeField]
	private GameObject highlight = null;
	[SerializeField]
	private Image portraitImage = null;

	private Row player;
	private bool isCurrentPlayer;
	private AllocateResourcesPoliceCard assignedCard;

	public Row Player { get { return player; } }

	public bool IsCurrentPlayer { get { return isCurrentPlayer; } }

	public AllocateResourcesPoliceCard AssignedCard { get { return assignedCard; } }

	public Row CardInfo { get { return assignedCard.CardInfo; } }

	public void SetInfo(Row player, Row currentPlayer)
	{
		this.player = player;
		// The rows come from the same state, so the current player is the very same row.
		isCurrentPlayer = object.ReferenceEquals(player, currentPlayer);
		assignedCard = null;
		portraitImage.sprite = UI.Instance.Assets.GetActivePlayerSprite((string)player.Get<Row>("police").Get<HardCore.Blackboard.Text>("id"));
	}

	/// <summary>
	/// Only keeps the card; the dialog moves it.
	/// </summary>
	public void AssignCard(AllocateResourcesPoliceCard card)
	{
		assignedCard = card;
	}

	/// <summary>
	/// Any card is taken: the dialog sends back one already here.
	/// </summary>
	public bool OnDragDrop(PointerEventData eventData)
	{
		return true;
	}

	public void TryActivateHighlight()
	{
		if (highlight)
		{
			highlight.SetActive(true);
		}
	}

	public void DeactivateHighlight()
	{
		if (highlight)
		{
			highlight.SetActive(false);
		}
	}
}
