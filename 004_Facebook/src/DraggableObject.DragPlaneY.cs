using UnityEngine;

public partial class DraggableObject
{
    protected partial class DragPlaneY
    {
        /// <summary>
        /// The drag runs on the level plane through the grabbed point (the target's position less
        /// the offset), so the object keeps its height and stays the same distance from the
        /// pointer.
        /// </summary>
        public DragPlaneY(Camera camera, Transform target, bool dragAllowed, Vector3 offset, Vector2 screenPos)
            : base(camera, target, dragAllowed, offset, screenPos)
        {
            this.constraint = new Plane(Vector3.up, target.position - offset);
        }
    }
}
