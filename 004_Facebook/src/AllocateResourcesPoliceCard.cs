using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using HardCore.Blackboard;

// A police card of the allocate-resources dialog, dragged from its place onto a player. It shows
// itself, and its detail on a long press, through the ModalPoliceCard beside it.
[RequireComponent(typeof(ModalPoliceCard))]
public class AllocateResourcesPoliceCard : DraggableWidget
{
    private RectTransform cachedParent;
    private Row cachedCardInfo;
    private Graphic raycastTarget;

    public Row CardInfo
    {
        get
        {
            return cachedCardInfo;
        }
    }

    public void SetInfo(Row cardInfo, RectTransform parent)
    {
        cachedCardInfo = cardInfo;
        cachedParent = parent;
        raycastTarget = GetComponent<Graphic>();
        onDragBeginExt = OnDragBegin;
        onDragEndExt = OnDragEnd;

        // Not from a hand, so there is no hand index.
        GetComponent<ModalPoliceCard>().SetInfo(cardInfo, -1);
    }

    public void ReturnToParent()
    {
        MoveTo(cachedParent);
    }

    public void AttachToDropArea(AllocateResourcesPlayerDropArea dropArea)
    {
        MoveTo(dropArea.transform);
    }

    private void MoveTo(Transform parent)
    {
        RectTransform.SetParent(parent, false);
        RectTransform.anchoredPosition = Vector2.zero;
    }

    private void OnDragBegin(PointerEventData eventData)
    {
        // So that the raycast at the drop sees the player under the card.
        raycastTarget.raycastTarget = false;

        AllocateResourcesDialog dialog = GetComponentInParent<AllocateResourcesDialog>();
        // To make sure we're always visible.
        RectTransform.SetParent(dialog.transform);
        dialog.ActivateHighlights();
    }

    private void OnDragEnd(PointerEventData eventData)
    {
        AllocateResourcesDialog dialog = GetComponentInParent<AllocateResourcesDialog>();
        dialog.DeactivateHighlights();

        AllocateResourcesPlayerDropArea dropArea = null;
        if (eventData.pointerCurrentRaycast.gameObject != null)
        {
            dropArea = eventData.pointerCurrentRaycast.gameObject.GetComponent<AllocateResourcesPlayerDropArea>();
        }

        // The card leaves the player it was on; dropped on a player it goes there, else home.
        dialog.RemoveCardFromDropArea(this);
        if (dropArea != null && dropArea.OnDragDrop(eventData))
        {
            dialog.AddCardToDropArea(this, dropArea);
        }
        else
        {
            ReturnToParent();
        }

        raycastTarget.raycastTarget = true;
    }
}
