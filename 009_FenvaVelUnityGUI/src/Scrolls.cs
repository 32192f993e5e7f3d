/*
 * Builds scrollbar styles of a chosen width or height for scroll views. Each type makes its own
 * copy of the skin's bar style, but changes the thumb size on the shared global skin. Dispose must
 * run to restore the thumb for every other control.
 */
using System;
using UnityEngine;

namespace HardCore.Unity.GUI
{
	public class VerticalScrollBar : IDisposable
	{
		public VerticalScrollBar(float width)
		{
			style = new GUIStyle(UnityEngine.GUI.skin.verticalScrollbar);
			style.fixedWidth = width;
			thumbWidth = UnityEngine.GUI.skin.verticalScrollbarThumb.fixedWidth;
			UnityEngine.GUI.skin.verticalScrollbarThumb.fixedWidth = width;
		}

		UnityEngine.GUIStyle style;
		float thumbWidth;
		public GUIStyle Style { get { return style; } }
		public void Dispose() { UnityEngine.GUI.skin.verticalScrollbarThumb.fixedWidth = thumbWidth; }
	}
	public class HorizontalScrollBar : IDisposable
	{
		public HorizontalScrollBar(float height)
		{
			style = new GUIStyle(UnityEngine.GUI.skin.horizontalScrollbar);
			style.fixedHeight = height;
			thumbHeight = UnityEngine.GUI.skin.horizontalScrollbarThumb.fixedHeight;
			UnityEngine.GUI.skin.horizontalScrollbarThumb.fixedHeight = height;
		}

		UnityEngine.GUIStyle style;
		float thumbHeight;
		public GUIStyle Style { get { return style; } }
		public void Dispose() { UnityEngine.GUI.skin.horizontalScrollbarThumb.fixedHeight = thumbHeight; }	
	}
}
