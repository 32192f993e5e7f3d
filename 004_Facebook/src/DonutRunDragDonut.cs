using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

// One donut of the donut run, dragged from its place onto another player and back.
public class DonutRunDragDonut : DraggableWidget
{
    private RectTransform home;
    private Graphic raycastTarget;

    protected override void Start()
    {
        base.Start();
        home = RectTransform.parent as RectTransform;
        raycastTarget = GetComponent<Graphic>();
        onDragBeginExt = OnDragBegin;
        onDragEndExt = OnDragEnd;
    }

    private void OnDragBegin(PointerEventData eventData)
    {
        DonutRunModalDialog dialog = GetComponentInParent<DonutRunModalDialog>();
        // So that the raycast at the drop sees the player under the donut.
        raycastTarget.raycastTarget = false;

        // Taken off a player: the donut is theirs no more.
        if (GetComponentInParent<DonutRunDropTarget>())
        {
            dialog.OnDonutRemoved(this);
        }

        RectTransform.SetParent(dialog.transform, true);
        dialog.ActivateHighlight();
    }

    private void OnDragEnd(PointerEventData eventData)
    {
        DonutRunModalDialog dialog = GetComponentInParent<DonutRunModalDialog>();
        dialog.DeactivateHighlight();

        DonutRunDropTarget target = null;
        if (eventData.pointerCurrentRaycast.gameObject != null)
        {
            target = eventData.pointerCurrentRaycast.gameObject.GetComponent<DonutRunDropTarget>();
        }

        bool dropped = target != null && target.OnDragDrop(eventData);
        RectTransform.SetParent(dropped ? target.transform : home, false);
        RectTransform.anchoredPosition = Vector2.zero;
        if (dropped)
        {
            dialog.OnDonutDropped(this);
        }

        raycastTarget.raycastTarget = true;
    }
}
