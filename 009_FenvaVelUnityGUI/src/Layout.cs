/*
 * Immediate-mode helpers that return the possibly changed value for the caller to store. Some draw
 * label, value text and slider in fixed rects; the others are layout-based selectors.
 */
using System;
using UnityEngine;

namespace HardCore.Unity.GUI
{
	public static class Layout
	{
		#region Definitions

		static float SliderVertOffset = 5f;

		#endregion

		#region API

		public static void Text(string label, string value, float x, float y, float labelW, float valueW, float h)
		{
			// Each column is drawn only when its width is positive, and x advances past it, so a
			// zero width collapses the column.
			if (!string.IsNullOrEmpty(label) && labelW > 0f)
			{
				UnityEngine.GUI.Label(new Rect(x, y, labelW, h), label); x += labelW;
			}
			if (valueW > 0f)
			{
				UnityEngine.GUI.Label(new Rect(x, y, valueW, h), value); x += valueW;
			}
		}
		public static float FloatSlider(string label, float value, float valueMin, float valueMax, float x, float y, float labelW, float valueW, float sliderW, float h)
		{
			if (!string.IsNullOrEmpty(label) && labelW > 0f)
			{
				UnityEngine.GUI.Label(new Rect(x, y, labelW, h), label); x += labelW;
			}
			if (valueW > 0f)
			{
				UnityEngine.GUI.Label(new Rect(x, y, valueW, h), value.ToString("0.000")); x += valueW;
			}
			// The slider sits after both columns and 5 pixels lower; e.g. x=10, labelW=100,
			// valueW=50 puts it at x=160.
			return UnityEngine.GUI.HorizontalSlider(new Rect(x, y + SliderVertOffset, sliderW, h), value, valueMin, valueMax);
		}
		public static int IntSlider(string label, int value, int valueMin, int valueMax, float x, float y, float labelW, float valueW, float sliderW, float h)
		{
			if (!string.IsNullOrEmpty(label) && labelW > 0f)
			{
				UnityEngine.GUI.Label(new Rect(x, y, labelW, h), label); x += labelW;
			}
			if (valueW > 0f)
			{
				UnityEngine.GUI.Label(new Rect(x, y, valueW, h), value.ToString()); x += valueW;
			}
			// The float result is cast back, truncating toward zero, so 3.7 becomes 3.
			return (int)UnityEngine.GUI.HorizontalSlider(new Rect(x, y + SliderVertOffset, sliderW, h), (float)value, (float)valueMin, (float)valueMax);
		}
		public static int StringListSelector(int selected, string[] values, float buttonWidth, float textWidth)
		{
			GUILayout.BeginHorizontal();
			// Each arrow is disabled at its end of the list or when the GUI is already disabled; a
			// click moves one step.
			using(new SetEnabled(UnityEngine.GUI.enabled && selected > 0))
			{
				if(GUILayout.Button("<", GUILayout.MaxWidth(buttonWidth)))
				{ selected --; }
			}

			// A negative index is clamped so the first entry is shown.
			GUILayout.Label(values[Mathf.Max(selected, 0)].ToString(), GUILayout.MaxWidth(textWidth));

			using(new SetEnabled(UnityEngine.GUI.enabled && selected < values.Length - 1))
			{
				if(GUILayout.Button(">", GUILayout.MaxWidth(buttonWidth)))
				{ selected ++; }
			}
			GUILayout.EndHorizontal();
			return selected;
		}
		public static T EnumSelector<T>(T value) where T : struct
		{
			var values = (T[])(System.Enum.GetValues(typeof(T)));
			var valueNames = System.Enum.GetNames(typeof(T));
			// IndexOf gives -1 for an undeclared value; if the grid then reports no selection, the
			// input is returned unchanged.
			int index = System.Array.IndexOf(values, value);
			index = GUILayout.SelectionGrid(index, valueNames, valueNames.Length);
			return index < 0 ? value : values[index];
		}

		#endregion
	}
}
