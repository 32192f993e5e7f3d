/*
 * Keeps this RectTransform pinned to one edge of a target RectTransform every frame. Update reads
 * the target's world corners and picks a point on the chosen edge, centred along that edge. It
 * offsets that point by the padding, then either jumps there or moves toward it at a capped speed.
 * The z coordinate always comes from this object.
 */
using UnityEngine;

public class AttachToRectEdge : MonoBehaviour {

    [SerializeField]
    private RectTransform target;
    [SerializeField]
    private Edge edge = Edge.Bottom;

    [SerializeField]
    private Vector2 padding = Vector2.zero;

    [SerializeField]
    private bool snap = true;
    [SerializeField]
    private float maxDelta = 100f;

    /// <summary>
    /// Start caches the component and a reusable four-corner buffer, so Update allocates nothing
    /// per frame.
    /// </summary>
    private RectTransform rectTransform;
    private Vector3[] worldCorners;

    public enum Edge {
        Left,
        Right,
        Top,
        Bottom
    }

    void Start() {
        rectTransform = GetComponent<RectTransform>();
        worldCorners = new Vector3[4];
    }

    void Update() {
        // Skips all work when there is no target, and never follows itself.
        if (target != null && target != rectTransform) {
            // Get the corners in world space, order is bottom left, top left,
            // top right and bottom right.
            target.GetWorldCorners(worldCorners);

            float x = 0f;
            float y = 0f;

            switch (edge) {
                case Edge.Left:
                    // Padding is multiplied by this object's own local scale. Left and Bottom
                    // subtract it on their outward axis, so positive padding pushes away from the
                    // target on every edge, while the other axis adds it.
                    x = worldCorners[0].x - padding.x * rectTransform.localScale.x;
                    y = (worldCorners[0].y + worldCorners[1].y) / 2f + padding.y * rectTransform.localScale.y;
                    break;
                case Edge.Right:
                    x = worldCorners[2].x + padding.x * rectTransform.localScale.x;
                    y = (worldCorners[2].y + worldCorners[3].y) / 2f + padding.y * rectTransform.localScale.y;
                    break;
                case Edge.Top:
                    x = (worldCorners[1].x + worldCorners[2].x) / 2f + padding.x * rectTransform.localScale.x;
                    y = worldCorners[1].y + padding.y * rectTransform.localScale.y;
                    break;
                case Edge.Bottom:
                    // Example: corners (0,0) to (200,100), padding (0,10) and scale 1 give
                    // (100,-10).
                    x = (worldCorners[0].x + worldCorners[3].x) / 2f + padding.x * rectTransform.localScale.x;
                    y = worldCorners[3].y - padding.y * rectTransform.localScale.y;
                    break;
            }

            Vector3 newPosition = new Vector3(x, y, rectTransform.position.z);

            if (rectTransform.position != newPosition) {
                if (snap) {
                    // Just snap to the exact position
                    rectTransform.position = newPosition;
                } else {
                    // maxDelta is distance per second, and MoveTowards never overshoots, so the
                    // object settles exactly on newPosition.
                    Vector3 adjustedPosition = Vector3.MoveTowards(rectTransform.position, newPosition, maxDelta * Time.deltaTime);
                    rectTransform.position = adjustedPosition;
                }
            }
        }
    }
}
