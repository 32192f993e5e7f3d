/*
 * Scoped helpers for using blocks: each constructor changes global IMGUI state or opens layout
 * groups, and Dispose undoes it. The state types save the previous enabled flag, color or style
 * offset and write it back. The layout types pair each Begin call with its End call. Nested scopes
 * must be disposed in reverse order, as using blocks do.
 */
using System;
using UnityEngine;

namespace HardCore.Unity.GUI
{
	public class TrimEnabled : IDisposable
	{
		readonly bool prevEnabled;
		public TrimEnabled(bool enabled)
		{
			// Can only narrow: if the GUI is already disabled it stays disabled whatever is
			// passed, so an outer disabled scope wins.
			prevEnabled = UnityEngine.GUI.enabled;
			UnityEngine.GUI.enabled = !prevEnabled ? false : enabled;
		}
		public void Dispose()
		{
			UnityEngine.GUI.enabled = prevEnabled;
		}
	}
	public class SetEnabled : IDisposable
	{
		readonly bool prevEnabled;
		public SetEnabled(bool enabled)
		{
			prevEnabled = UnityEngine.GUI.enabled;
			// Unlike TrimEnabled, this overrides the outer state, so it can re-enable controls
			// inside a disabled scope.
			UnityEngine.GUI.enabled = enabled;
		}
		public void Dispose()
		{
			UnityEngine.GUI.enabled = prevEnabled;
		}
	}
	public class SetColor : IDisposable
	{
		public enum Type
		{
			All,
			Content,
			Background,
		}

		/// <summary>
		/// Remembers which of the three colors was changed so Dispose restores that same one.
		/// </summary>
		readonly Type type;
		readonly Color prevColor;
		public SetColor(Type type, Color color)
		{
			this.type = type;
			switch(type)
			{
			case Type.All:
				prevColor = UnityEngine.GUI.color;
				UnityEngine.GUI.color = color;
				break;
			case Type.Content:
				prevColor = UnityEngine.GUI.contentColor;
				UnityEngine.GUI.contentColor = color;
				break;
			case Type.Background:
				prevColor = UnityEngine.GUI.backgroundColor;
				UnityEngine.GUI.backgroundColor = color;
				break;
			}
		}
		/// <summary>
		/// When predicate is false the current color is written back unchanged, so the scope has no
		/// visible effect but is disposed the same way.
		/// </summary>
		public SetColor(Type type, Color color, bool predicate)
			: this(type, predicate ? color : SetColor.Current(type))
		{
		}
		public void Dispose()
		{
			switch(type)
			{
			case Type.All:
				UnityEngine.GUI.color = prevColor;
				break;
			case Type.Content:
				UnityEngine.GUI.contentColor = prevColor;
				break;
			case Type.Background:
				UnityEngine.GUI.backgroundColor = prevColor;
				break;
			}
		}
		public static Color Current(SetColor.Type type)
		{
			var value = Color.clear;
			switch(type)
			{
			case Type.All:
				value = UnityEngine.GUI.color;
				break;
			case Type.Content:
				value = UnityEngine.GUI.contentColor;
				break;
			case Type.Background:
				value = UnityEngine.GUI.backgroundColor;
				break;
			}
			return value;
		}
	}
	public class Indent : IDisposable
	{
		public Indent(float pixels)
		{
			// The space pushes a vertical group right; Dispose closes the vertical group before
			// the horizontal one to keep the nesting valid.
			GUILayout.BeginHorizontal();
			GUILayout.Space(pixels);
			GUILayout.BeginVertical();
		}
		public void Dispose()
		{
			GUILayout.EndVertical();
			GUILayout.EndHorizontal();
		}
	}
	public class Horizontal : IDisposable
	{
		public Horizontal(params GUILayoutOption[] options)
		{
			GUILayout.BeginHorizontal(options);
		}
		public void Dispose()
		{
			GUILayout.EndHorizontal();
		}
	}
	public class Vertical : IDisposable
	{
		public Vertical(params GUILayoutOption[] options)
		{
			GUILayout.BeginVertical(options);
		}
		public void Dispose()
		{
			GUILayout.EndVertical();
		}
	}
	public class ContentOffset : IDisposable
	{
		readonly GUIStyle style;
		Vector2 savedOffset;
		public ContentOffset(GUIStyle style, Vector2 offset)
			: this(style, offset.x, offset.y)
		{
		}
		public ContentOffset(GUIStyle style, float x, float y)
		{
			this.style = style;
			this.savedOffset = this.style.contentOffset;
			// The offset is added to the style's existing offset; the style object is changed in
			// place, so every control using it shifts until Dispose.
			this.style.contentOffset = new Vector2(savedOffset.x + x, savedOffset.y + y);
		}
		public void Dispose()
		{
			style.contentOffset = savedOffset;
		}
	}
}
