using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Behaviour for the drag and drop-able objects in the game view.
/// Provides mouse + touch drag and drop functionality for a single object.
/// </summary>
[RequireComponent(typeof(Collider))]
public partial class DraggableObject : MonoBehaviour
{
    #region Enums

    public enum Constraint
    {
        Plane_Y
    };

    public enum DropResponse
    {
        Handled,
        Ignored,
        ReturnToStart
    }

    #endregion

    #region Types & Delegates

    public delegate void OnClickDelegate(DraggableObject obj);
    public delegate DropResponse OnDroppedInBucketDelegate(DraggableObject obj, DraggableBucket bucket);

    protected abstract class DragData
    {
        #region Constants

        const float DeadZone = 4f;

        #endregion

        #region Enums

        public enum InputState
        {
            Pressed,
            Dragging,
            DraggingNotAllowed,
            Released
        }

        #endregion

        #region Public Members

        public readonly Camera Camera;
        public readonly Transform Target;
        public readonly bool DragAllowed;
        public readonly Vector3 Start;
        public readonly Vector3 Offset;

        public DraggableBucket Bucket;

        #endregion

        #region Private Members

        private Vector2 startPos;
        private Vector2 screenPos;
        private InputState state;
        private bool wasDragged;
        private bool wasDragNotAllowed;

        #endregion

        #region Constructors

        public DragData(Camera camera, Transform target, bool dragAllowed, Vector3 offset, Vector2 screenPos)
        {
            this.Camera = camera;
            this.Target = target;
            this.DragAllowed = dragAllowed;
            this.Start = target.transform.position;
            this.Offset = offset;
            this.startPos = screenPos;
            this.screenPos = screenPos;
        }

        #endregion

        #region Public Methods

        public Vector2 ScreenPos
        {
            get { return screenPos; }
            protected set { screenPos = value; }
        }

        public InputState State 
        {
            get
            {
                return state;
            }
            set
            {
                // State only moves forward in enum order (Pressed, Dragging, DraggingNotAllowed,
                // Released), and an equal or lower value is ignored. So each case below runs at
                // most once, and nothing reopens a released drag.
                if (value > state)
                {
                    state = value;

                    switch (state)
                    {
                        case InputState.Dragging:
                            wasDragged = true;

                            Collider collider = Target.GetComponent<Collider>();
                            
                            if (collider != null)
                            {
                                // Turns off the carried object's own collider so it does not block
                                // raycasts while dragged. It is turned back on at Released.
                                collider.enabled = false;
                            }
                            break;

                        case InputState.DraggingNotAllowed:
                            wasDragNotAllowed = true;
                            break;

                        case InputState.Released:
                            Collider collider2 = Target.GetComponent<Collider>();
                            
                            if (collider2 != null)
                            {
                                collider2.enabled = true;
                            }
                            break;
                    }
                }
            }
        }

        public bool IsDragging
        {
            get { return State == InputState.Dragging; }
        }

        public bool IsReleased
        {
            get { return state >= InputState.Released; }
        }

        public bool WasDragged
        {
            get { return wasDragged; }
        }

        public bool WasDragNotAllowed
        {
            get { return wasDragNotAllowed; }
        }

        public virtual bool UpdateScreenPos(Vector2 screenPos, out Vector3? newWorldPos)
        {
            newWorldPos = null;

            if (State == InputState.Pressed && screenPos != ScreenPos)
            {
                // The dead zone is compared squared (16). A press that moves 4 pixels or less
                // stays a click rather than a drag.
                if ((screenPos - this.startPos).sqrMagnitude > DeadZone * DeadZone)
                {
                    State = DragAllowed ? InputState.Dragging : InputState.DraggingNotAllowed;
                }
            }

            // newWorldPos is never set here, so the base always returns false, and only subclasses
            // report a position.
            return (newWorldPos != null);
        }

        #endregion
    }

    protected partial class DragPlaneY : DragData
    {
        #region Private Members

        private Plane constraint;

        #endregion

        #region Public Methods

        public override bool UpdateScreenPos(Vector2 screenPos, out Vector3? newWorldPos)
        {
            // The base call runs first so its dead-zone check can switch State to Dragging before
            // IsDragging is tested.
            base.UpdateScreenPos(screenPos, out newWorldPos);

            // Check for updates to screen space position
            newWorldPos = null;

            if (IsDragging && (screenPos != this.ScreenPos))
            {
                this.ScreenPos = screenPos;
                float distance;

                Ray ray = Camera.ScreenPointToRay(this.ScreenPos);

                if (constraint.Raycast(ray, out distance))
                {
                    // plane has been struck so report new position
                    newWorldPos = (ray.GetPoint(distance) - Offset);
                }
            }

            return (newWorldPos != null);
        }

        #endregion
    }

    #endregion

    #region Public Editor Members

    public OnClickDelegate OnClick;
    public OnDroppedInBucketDelegate OnDroppedInBucket;
    
    public Transform Target;
    public Camera SpecificCamera;
    public Constraint MovementConstraint;
    public float MovementParam;
	public bool DragAllowed = true;

	#endregion

	#region Protected Members

	/// <summary>
	/// The state of the drag currently in progress, if any.
	/// </summary>
	protected DragData dragData;

	#endregion

	#region Protected Properties

	/// <summary>
	/// Determines which camera we'll be using for raytracing.
	/// </summary>
	protected Camera ControllingCamera
	{
		get { return this.SpecificCamera != null ? this.SpecificCamera : Camera.main; }
	}

	#endregion

	#region Protected Methods

	protected virtual void Reset()
    {
        // Set us as the target
        this.Target = transform;
    }

    protected virtual void Update()
    {
        if (dragData != null)
        {
            // The drag counts as released only when both the mouse button and every touch are
            // gone, in addition to OnMouseUp.
            if((Input.GetMouseButton(0) == false) && (Input.touchCount <= 0))
            {
                dragData.State = DragData.InputState.Released;
            }

            if (dragData.IsReleased)
            {
                if (dragData.WasDragged)
                {
                    // Update one final time
                    RefreshBuckets(dragData);

                    Drop(dragData);
                }
                else
                {
                    // If click is allowed; it gets called.
                    if ((dragData.WasDragNotAllowed == false) && (OnClick != null))
                    {
                        OnClick(this);
                    }
                }

                // Clear state
                dragData = null;
            }
            else
            {
                UpdateDragging(dragData);
            }
        }
        else
        {
            // The component switches itself off when idle, and OnMouseDown switches it back on, so
            // Update only runs during a press.
            enabled = false;
        }
    }

    protected virtual void OnMouseDown()
    {
        RaycastHit hit;
        Ray ray = ControllingCamera.ScreenPointToRay(Input.mousePosition);

        if (Physics.Raycast(ray, out hit))
        {
            switch (this.MovementConstraint)
            {
                case Constraint.Plane_Y:
                {
                    // Start a drag constrained to a plane
                    this.dragData = new DragPlaneY(ControllingCamera, this.Target, DragAllowed, 
                        this.Target.position - hit.point, Input.mousePosition);

                    enabled = true;
                    
                    break;
                }
            }
        }
    }

    protected virtual void OnMouseUp()
    {
        // dragging has stopped
        if (dragData != null)
        {
            dragData.State = DragData.InputState.Released;
        }
    }
    
    protected virtual void UpdateDragging(DragData dragData)
    {
        Vector3? pos;

        if (dragData.UpdateScreenPos(Input.mousePosition, out pos))
        {
            this.Target.transform.position = pos.Value;

            RefreshBuckets(dragData);
        }
    }

    /// <summary>
    /// Finds the bucket, if any, directly under the item that was just dropped and sends a 
    /// message to determine how to respond. If the bucket responds that the item wasn't handled
    /// move it back to it's starting position. If there's not bucket present return the item to the
    /// start position.
    /// </summary>
    /// <param name="dragData"></param>
    protected virtual void Drop(DragData dragData)
    {
        DropResponse action = DropResponse.ReturnToStart;

        // The bucket is looked up again at the last screen position, because the final refresh has
        // just cleared dragData.Bucket.
        DraggableBucket bucket = FindBucket(dragData.ScreenPos);

        if ((bucket != null) && (this.OnDroppedInBucket != null))
        {
            action = OnDroppedInBucket(this, bucket);
        }
        
        // Handled and Ignored both leave the object where it was dropped; only ReturnToStart moves
        // it back.
        switch (action)
        {
            case DropResponse.ReturnToStart:
            {
                //Recoil back to the start position
                dragData.Target.position = dragData.Start;
                break;
            }
        }
    }

    /// <summary>
    /// Finds any buckets directly underneath the this object.
    /// </summary>
    /// <param name="screenPos"></param>
    /// <returns></returns>
    protected virtual DraggableBucket FindBucket(Vector2 screenPos)
    {
        Ray ray = ControllingCamera.ScreenPointToRay(screenPos);

        var hits = new List<RaycastHit>(Physics.RaycastAll(ray).OrderBy((h) => h.distance));

        // Remove any that are this object
        while (hits.Count > 0 && hits.First().collider.gameObject == this.gameObject)
        {
            hits.RemoveAt(0);
        }

        // Find first object with a bucket behaviour; we have to do this because we might have an object with a collider on the ignore ray cast layer
        return hits.Select((h) => h.transform.GetComponent<DraggableBucket>()).FirstOrDefault((db) => db != null);
    }

    protected virtual void RefreshBuckets(DragData dragData)
    {
        // Find any buckets under us
        var bucket = dragData.IsReleased ? null : FindBucket(dragData.ScreenPos);

        // Has something changed?
        if (bucket != dragData.Bucket)
        {
            // Release the last one
            if (dragData.Bucket != null)
            {
                dragData.Bucket.Targetted = false;
            }

            // Assign the new one
            dragData.Bucket = bucket;

            // Capture it
            if (dragData.Bucket != null)
            {
                dragData.Bucket.Targetted = true;
            }
        }
    }

    #endregion
}
