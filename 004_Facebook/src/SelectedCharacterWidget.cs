using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One player's seat on the choose-police screen: the police dragged onto it is that player's
/// pick. The screen makes one per player, in player order.
/// </summary>
public class SelectedCharacterWidget : MonoBehaviour, IDragDropTarget
{
	[SerializeField]
	private RectTransform draggableSlot = null;
	[SerializeField]
	private UnityEngine.UI.Text nameText = null;
	[SerializeField]
	private GameObject selectedObject = null;

	private DraggablePlayerWidget draggable;
	private bool allowSelection;

	/// <summary>
	/// The player's seat, 0 for player1. Read from the order of the seats when asked.
	/// </summary>
	public int Index
	{
		get
		{
			return transform.GetSiblingIndex();
		}
	}

	public void SetName(string playerName)
	{
		nameText.text = playerName;
	}

	/// <summary>
	/// Whether this screen's user may pick for this seat.
	/// </summary>
	public void AllowSelection(bool allow)
	{
		allowSelection = allow;
	}

	public void AssignDraggable(DraggablePlayerWidget draggable)
	{
		this.draggable = draggable;
		draggable.RectTransform.SetParent(draggableSlot, false);
		draggable.RectTransform.anchoredPosition = Vector2.zero;
	}

	public bool IsWidgetAssigned(DraggablePlayerWidget draggable)
	{
		return this.draggable == draggable;
	}

	/// <summary>
	/// Deselecting also lets go of the police, which has gone back home or to another seat.
	/// </summary>
	public void Select(bool selected)
	{
		selectedObject.SetActive(selected);
		if (!selected)
		{
			draggable = null;
		}
	}

	public bool OnDragDrop(PointerEventData eventData)
	{
		return allowSelection;
	}
}
