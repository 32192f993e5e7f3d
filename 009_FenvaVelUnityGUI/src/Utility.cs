/*
 * Builds GUIStyle copies whose font size fills a target widget height, caching one copy per source
 * style. Each call reuses and rewrites that cached copy.
 */
using UnityEngine;
using System.Collections.Generic;

namespace HardCore.Unity.GUI
{
	public static class Utility
	{
		#region Definitions

		const int MinPadding = 1;
		static readonly Dictionary<GUIStyle, GUIStyle> sStyleMap = new Dictionary<UnityEngine.GUIStyle, UnityEngine.GUIStyle>();

		#endregion

		#region API

		public static GUIStyle StyleWithFontSize(this GUIStyle source, float widgetRatio, float fontScale)
		{
			// Widget height is a fraction of the current camera's pixel height, or of the screen
			// height when no camera is current.
			return StyleWithFontSize(source, Mathf.FloorToInt(widgetRatio * (Camera.current != null ? Camera.current.pixelHeight : Screen.height)), fontScale);
		}
		public static GUIStyle StyleWithFontSize(GUIStyle source, int widgetHeight, float fontScale)
		{
			GUIStyle outStyle;
			if(!sStyleMap.TryGetValue(source, out outStyle))
			{
				outStyle = new UnityEngine.GUIStyle(source);
				sStyleMap[source] = outStyle;
			}
			// E.g. height 30, fontScale 0.6: 12/2-1 gives padding 5, so top 4, bottom 5, font size
			// 21.
			int padding = Mathf.Max(Mathf.FloorToInt(widgetHeight*(1f - fontScale)) / 2 - 1, MinPadding);
			outStyle.padding = new RectOffset(outStyle.padding.left, outStyle.padding.right, padding - 1, padding);
			outStyle.fontSize = widgetHeight - outStyle.padding.vertical;
			return outStyle;
		}


		#endregion	
	}
}
