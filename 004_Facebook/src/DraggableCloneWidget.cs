/*
 * A UI widget that, when dragged, spawns a copy and moves the copy instead of itself.
 * OnPointerDown records where the press landed, and that offset is handed to the copy in
 * OnBeginDrag. The owner then forwards every OnDrag and OnEndDrag call to the copy, which shifts
 * its anchored position and fires the end events before the owner destroys it. If the first drag
 * motion does not match the allowed direction, the copy is discarded and the drag is passed to an
 * enclosing ScrollRect.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class DraggableCloneWidget : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler
{
  public enum Direction
  {
    Both = 0,
    Horizontal,
    Vertical
  }

  [SerializeField] protected Direction allowedDirection = Direction.Both;

  [SerializeField] protected DraggableCloneWidget clone;

  [SerializeField] public Transform dragParent;

  [SerializeField] protected UnityEvent onDragBegin;
  [SerializeField] protected UnityEvent onDragEnd;
  /// <summary>
  /// True only on a copy that accepted a drag; it makes OnDrag move this widget and OnEndDrag fire
  /// the end events.
  /// </summary>
  bool down = false;
  Vector2 downOffset;

  ScrollRect parentScroll;

  DraggableCloneWidget dragClone;

  protected RectTransform rectTransform;
  public RectTransform RectTransform
  {
    get
    {
      if (!rectTransform)
      {
        rectTransform = transform as RectTransform;
      }
      return rectTransform;
    }
  }

  [NonSerialized]
  protected bool allowDrag;

  public bool IsDragging { get { return down; } }

  protected delegate void CloneDelegate(DraggableCloneWidget source, PointerEventData eventData);
  [NonSerialized]
  protected CloneDelegate onDragCloneExt;

  protected delegate void DragDelegate(PointerEventData eventData);
  [NonSerialized]
  protected DragDelegate onDragBeginExt;
  [NonSerialized]
  protected DragDelegate onDragEndExt;

  protected virtual void Awake()
  {
    allowDrag = true;
    rectTransform = GetComponent<RectTransform>();
  }

  public virtual void OnPointerDown(PointerEventData eventData)
  {
    // The null camera treats the canvas as screen-space overlay.
    RectTransformUtility.ScreenPointToLocalPointInRectangle(RectTransform, eventData.position, null, out downOffset);
  }

  public virtual void OnBeginDrag(PointerEventData eventData)
  {
    if (!down && allowDrag)
    {
      var toClone = clone != null ? clone : this;
      var cloneObject = Instantiate(toClone.gameObject);
      dragClone = cloneObject.GetComponent<DraggableCloneWidget>();

      Transform parent = dragParent != null ? dragParent : transform;
      cloneObject.transform.SetParent(parent, false);
      cloneObject.transform.rotation = Quaternion.identity;

      var ownerCanvas = GetComponentInParent<Canvas>();
      var cloneCanvas = dragClone.GetComponentInParent<Canvas>();
      // On the same canvas the copy starts exactly over this widget; otherwise it is centred on
      // its anchors.
      if (ownerCanvas == cloneCanvas)
      {
        cloneObject.transform.position = transform.position;
      }
      else
      {
        dragClone.RectTransform.anchoredPosition = Vector2.zero;
      }

      dragClone.allowDrag = false;

      // Lets the copy set itself up from the source widget before any drag event reaches it.
      if (dragClone.onDragCloneExt != null)
      {
        dragClone.onDragCloneExt(this, eventData);
      }

      // The first movement decides: with Horizontal and a delta of (5,2), 5 > 2, so the copy
      // drags; with (2,5), the drag goes to the scroll view. Equal magnitudes reject both
      // single-axis modes.
      float abx = Mathf.Abs(eventData.delta.x);
      float aby = Mathf.Abs(eventData.delta.y);
      if (allowedDirection == Direction.Both ||
           (allowedDirection == Direction.Horizontal && abx > aby) ||
           (allowedDirection == Direction.Vertical && aby > abx))
      {
        dragClone.down = true;
        dragClone.downOffset = downOffset;
        if (dragClone.onDragBegin != null)
        {
          dragClone.onDragBegin.Invoke();
        }
        if (dragClone.onDragBeginExt != null)
        {
          dragClone.onDragBeginExt(eventData);
        }
      }
      else
      {
        Destroy(dragClone.gameObject);
        dragClone = null;
        parentScroll = GetComponentInParent<ScrollRect>();
        if (parentScroll != null)
        {
          parentScroll.OnBeginDrag(eventData);
        }
      }
    }
  }

  public virtual void OnEndDrag(PointerEventData eventData)
  {
    // The copy ends its drag before it is destroyed, so its end events still fire.
    if (dragClone != null)
    {
      dragClone.OnEndDrag(eventData);
      Destroy(dragClone.gameObject);
      dragClone = null;
    }
    else if (down)
    {
      down = false;

      if (onDragEnd != null)
      {
        onDragEnd.Invoke();
      }
      if (onDragEndExt != null)
      {
        onDragEndExt(eventData);
      }
    }
    else if (parentScroll)
    {
      parentScroll.OnEndDrag(eventData);
      parentScroll = null;
    }
  }

  public virtual void OnDrag(PointerEventData eventData)
  {
    if (dragClone != null)
    {
      dragClone.OnDrag(eventData);
    }
    else if (down)
    {
      Vector2 localPoint;
      RectTransformUtility.ScreenPointToLocalPointInRectangle(RectTransform, eventData.position, null, out localPoint);
      // With downOffset (10,0) and the pointer now at local (14,3), the widget moves by (4,3),
      // which puts the grab point back under the pointer.
      var pos = localPoint - downOffset;
      RectTransform.anchoredPosition += pos;
    }
    else if (parentScroll)
    {
      parentScroll.OnDrag(eventData);
    }
  }

  public void AllowDrag(bool allow)
  {
    // Only affects drags that begin later; a copy already being dragged carries on.
    allowDrag = allow;
  }
}
