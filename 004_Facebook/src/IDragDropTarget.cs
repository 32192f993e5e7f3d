/*
 * Lets an object handle a pointer drop event and return a bool.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IDragDropTarget
{
	bool OnDragDrop(PointerEventData eventData);
}
