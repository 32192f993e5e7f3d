/*
 * Acts as the single slot a dragged training portrait can land in. It holds at most one draggable,
 * moves it to its own centre, and turns an optional highlight object on and off while a drag is in
 * progress.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class OptionalTrainingDropArea : MonoBehaviour, IDragHighlightable, IDragDropTarget
{
	[SerializeField]
	private GameObject highlight;

	private OptionalTrainingDraggable draggable;
	
	private RectTransform rectTransform;

    private void Start()
    {
        rectTransform = transform as RectTransform;
    }

	public void AssignDraggable(OptionalTrainingDraggable draggable)
	{
		this.draggable = draggable;

        // Move the draggable under us.
        draggable.RectTransform.SetParent(this.rectTransform);
		draggable.RectTransform.anchoredPosition = Vector2.zero;
	}
    public void RemoveDraggable()
    {
        draggable = null;
    }

	// We can only drop cards here if we don't already have one in it.
	public bool OnDragDrop(PointerEventData eventData)
	{
		// Accepts a drop only while the slot is empty. RemoveDraggable clears the slot, so the
		// next drop is accepted.
		return draggable == null;
	}

	public void ActivateHighlight()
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
