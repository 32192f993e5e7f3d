using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using HardCore.Blackboard;

// Used to move the Swats to the right place.
public class SwatCardDragGhost : DraggableWidget
{
    // We need to disable our raycast target so that the raycast can see through us
    // to the drop target.
    private Graphic raycastTarget;

    // Include all inherited methods. We need to disable our raycast so that we can
    // hit the target underneath us because we are partially transparent.
    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        
        // Init.
        raycastTarget = GetComponent<Graphic>();
        raycastTarget.raycastTarget = false;
        
        // Highlight the drop target.
        UI.Instance.GameplayScreen.MainDialogHandler.ActivateMainDialogDropTarget();
    }

    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);
    }

    // Overridden drag-end out of convenience.
    public override void OnEndDrag(PointerEventData eventData)
    {
        base.OnEndDrag(eventData);

        // And reenable raycast.
        raycastTarget.raycastTarget = true;

        // Check if we hit a valid drop target.
        if (eventData.pointerCurrentRaycast.gameObject)
        {
            // Any other target type under the pointer is ignored and the Swat is simply discarded.
            ThreeModeDropTarget dropTarget = eventData.pointerCurrentRaycast.gameObject.GetComponent<ThreeModeDropTarget>();

            if (dropTarget)
            {
                dropTarget.AddSwat();
            }
        }
        
        // Remove the drop target highlight.
        UI.Instance.GameplayScreen.MainDialogHandler.DeactivateMainDialogDropTarget();

        // Delete the card.
        Destroy(gameObject);
    }
}
