using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The home slot of one police on the choose-police screen. Dropping the police back here
/// releases its pick.
/// </summary>
public class SelectablePlayerDragTarget : MonoBehaviour, IDragDropTarget
{
	public void AssignDraggable(DraggablePlayerWidget draggable)
	{
		draggable.RectTransform.SetParent(transform, false);
		draggable.RectTransform.anchoredPosition = Vector2.zero;
	}

	public bool OnDragDrop(PointerEventData eventData)
	{
		return true;
	}
}
