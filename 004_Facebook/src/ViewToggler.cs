/*
 * Draws one on-screen button per View in a strip placed by a screen-fraction rectangle, and each
 * button flips two GameObject groups in opposite directions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using HardCore.Unity.GUI;

public class ViewToggler : MonoBehaviour
{
	[Serializable]
	public class View
	{
		public List<GameObject> On = new List<GameObject>();
		public List<GameObject> Off = new List<GameObject>();

		public bool Valid
		{ get { return (On.Count + Off.Count) > 0; } }
		public void Toggle()
		{
			if (Valid)
			{
				// The first On object's state decides the direction; with On empty, the inverse of
				// the first Off object is used.
				var on = On.Count > 0 ? On[0].activeSelf : !Off[0].activeSelf;

				foreach (var g in On)
					g.SetActive(!on);
				foreach (var g in Off)
					g.SetActive(on);
			}
		}
	}

	public Rect Buttons = new Rect(0.0f, 0.0f, 0.1f, 0.05f);
	public List<View> Views = new List<View>();

	void OnGUI()
	{
		// Buttons holds screen fractions, so a width of 0.1 on a 1920-pixel screen gives 192
		// pixels.
		var position = new Rect(Buttons.x * Screen.width, Buttons.y * Screen.height, Buttons.width * Screen.width, Buttons.height * Screen.height);
		var index = 0;
		foreach (var view in Views)
		{
			using (new SetEnabled(view.Valid))
			{
				var rc = position;
				// Views split the strip evenly, and invalid views still take a disabled slot.
				rc.width /= Views.Count;
				rc.x += rc.width * index;
				if (GUI.Button(rc, "View " + index))
				{
					view.Toggle();
				}
			}
			++index;
		}
	}
}
