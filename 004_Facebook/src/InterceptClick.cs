using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Sits over a draggable icon and turns a tap on it into the icon's click. With no action set a
/// tap does nothing.
/// </summary>
public class InterceptClick : MonoBehaviour, IPointerClickHandler
{
	private Action tapEqualsClick;

	/// <summary>
	/// Null turns tap-to-click off.
	/// </summary>
	public void SetTapEqualsClick(Action click) {
		tapEqualsClick = click;
	}

	public void OnPointerClick(PointerEventData eventData) {
		if (tapEqualsClick != null) {
			tapEqualsClick();
		}
	}
}
