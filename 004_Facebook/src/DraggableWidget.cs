/*
 * Base drag behaviour for UI widgets: OnPointerDown records the grab point, OnBeginDrag decides
 * from the first movement whether this widget drags or the parent ScrollRect scrolls, OnDrag moves
 * the widget or forwards to the scroll, and OnEndDrag fires the end callbacks or finishes the
 * scroll. The down flag set in OnBeginDrag routes the later calls.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class DraggableWidget : MonoBehaviour, IEventSystemHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler
{
	public enum Direction
	{
		Both,
		Horizontal,
		Vertical
	}

	[SerializeField]
	protected Direction allowedDirection = Direction.Both;

	[SerializeField]
	protected UnityEvent onDragBegin = null;

	[SerializeField]
	protected UnityEvent onDragEnd = null;

	protected bool down;

	protected Vector2 downOffset;

	protected ScrollRect parentScroll;

	protected RectTransform rectTransform;

	/// <summary>
	/// False until Start runs, so no drag can start before then.
	/// </summary>
	protected bool allowDrag;

	protected DragDelegate onDragBeginExt;
	protected DragDelegate onDragEndExt;

	protected delegate void DragDelegate(PointerEventData eventData);

	public RectTransform RectTransform
	{
		get
		{
			if (rectTransform == null)
			{
				rectTransform = transform as RectTransform;
			}

			return rectTransform;
		}
	}

	public bool IsDragging
	{
		get
		{
			return down;
		}
	}

	public bool CanDrag
	{
		get
		{
			return allowDrag;
		}
	}

	protected virtual void Start()
	{
		allowDrag = true;
		rectTransform = GetComponent<RectTransform>();
	}

	public virtual void OnPointerDown(PointerEventData eventData)
	{
		// With a null camera Unity treats the canvas as screen-space overlay, here and in OnDrag.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(RectTransform, eventData.position, null, out downOffset);
	}

	public virtual void OnBeginDrag(PointerEventData eventData)
	{
		if (!down && allowDrag)
		{
			float absX = Mathf.Abs(eventData.delta.x);
			float absY = Mathf.Abs(eventData.delta.y);
			// Direction is judged by the first delta, and a tie fails both Horizontal and
			// Vertical; delta (3,5) on a Horizontal widget goes to the ScrollRect.
			if (allowedDirection == Direction.Both || (allowedDirection == Direction.Horizontal && absX > absY) || (allowedDirection == Direction.Vertical && absY > absX))
			{
				down = true;

				if (onDragBegin != null)
				{
					onDragBegin.Invoke();
				}
				
				if (onDragBeginExt != null) {
					onDragBeginExt(eventData);
				}
			}
			else
			{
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
		if (down)
		{
			down = false;

			if (onDragEnd != null)
			{
				onDragEnd.Invoke();
			}
			
			if (onDragEndExt != null) {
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
		if (down)
		{
			Vector2 localPosition = Vector2.zero;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(RectTransform, eventData.position, null, out localPosition);
			// Moving by the pointer's offset from the grab point keeps that point under the
			// pointer: grabbed at local (10,0) with the pointer now at (15,0), the widget shifts
			// by 5.
			Vector2 delta = localPosition - downOffset;
			RectTransform.anchoredPosition += delta;
		}
		else if (parentScroll)
		{
			parentScroll.OnDrag(eventData);
		}
	}

	public void AllowDrag(bool allow)
	{
		allowDrag = allow;
	}
}
