/*
 * Contract for switching an object's highlight on and off.
 */
using UnityEngine;

public interface IDragHighlightable
{
	void ActivateHighlight();
	void DeactivateHighlight();
}
