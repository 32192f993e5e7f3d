using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Put beside a draggable: while it is dragged near an edge of the screen, the main camera's
/// CameraAutoScroll pans the board that way.
/// </summary>
public class DraggableAutoScroll : MonoBehaviour, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// How near the edge counts, as a fraction of the screen.
    /// </summary>
    [SerializeField, Range(0f, 0.5f)]
    public float EdgeSize = 0.1f;

    public void OnDrag(PointerEventData eventData)
    {
        var autoScroll = Camera.main.GetComponent<CameraAutoScroll>();
        if (!autoScroll)
        {
            return;
        }

        var direction = new Vector2(Edge(eventData.position.x, Screen.width), Edge(eventData.position.y, Screen.height));
        if (direction == Vector2.zero)
        {
            autoScroll.DeregisterScroll(this);
        }
        else
        {
            autoScroll.RegisterScroll(this, direction);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Deregister();
    }

    private void OnDisable()
    {
        Deregister();
    }

    private void Deregister()
    {
        var autoScroll = Camera.main ? Camera.main.GetComponent<CameraAutoScroll>() : null;
        if (autoScroll)
        {
            autoScroll.DeregisterScroll(this);
        }
    }

    /// <summary>
    /// -1 near the low edge, 1 near the high edge, 0 between.
    /// </summary>
    private float Edge(float position, float size)
    {
        float edge = size * EdgeSize;
        return position < edge ? -1f : position > size - edge ? 1f : 0f;
    }
}
