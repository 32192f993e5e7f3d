/*
 * Acts as a temporary ghost while a donut card is dragged. When the drag starts, it stops its own
 * graphic from catching raycasts, so the pointer ray reaches whatever lies beneath it, and it
 * opens the main dialog's drop target. On release, a ThreeModeDropTarget under the pointer
 * receives a donut. The drop target is then closed and the ghost destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DonutCardDragGhost : DraggableWidget, IBeginDragHandler, IDragHandler, IEndDragHandler {
	Graphic raycastTarget;

    public DonutCardDragGhost() : base() { }
        public override void OnBeginDrag(PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);
                // Cached here because OnEndDrag uses it, so a drag must begin before it ends.
                raycastTarget = GetComponent<Graphic>();
            raycastTarget.raycastTarget = false;

            UI.Instance.GameplayScreen.MainDialogHandler.ActivateMainDialogDropTarget();
        }

        public override void OnDrag(PointerEventData eventData)
        {
            base.OnDrag(eventData);
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);
                raycastTarget.raycastTarget = true;

            // If the pointer is over nothing, or over an object without a ThreeModeDropTarget, no
            // donut is added, but cleanup still runs.
            if (eventData.pointerCurrentRaycast.gameObject)
            {
                var dropTarget = eventData.pointerCurrentRaycast.gameObject.GetComponent<ThreeModeDropTarget>();
                if (dropTarget)
                {
                    dropTarget.AddDonut();
                }
            }

            UI.Instance.GameplayScreen.MainDialogHandler.DeactivateMainDialogDropTarget();
            // Each ghost serves a single drag.
            Destroy(gameObject);
        }
}
