/*
 * ScreenRect holds a movable screen rectangle and an active flag; LayoutRect sets that flag and
 * opens a GUILayout area over the rectangle for a using block.
 */
using UnityEngine;

namespace HardCore.Unity.GUI
{
	public class ScreenRect
	{
		Rect rect;
		bool active;

		public ScreenRect(Rect rect)
		{
			this.rect = rect;
		}

		public Rect Rect { get { return rect; } }
		public void Move(Vector2 pos)
		{
			// Only the position changes; width and height are kept.
			rect.x = pos.x;
			rect.y = pos.y;
		}
		public bool Active { get { return active; } set { active = value; } }
	}
	public class LayoutRect : System.IDisposable
	{
		static int layoutCount = 0;
		public LayoutRect(ScreenRect screenRect)
		{
			Debug.Assert(layoutCount == 0, "Unexpected layout count '"+layoutCount+"': unmatched BeginArea/EndArea pair!");
			screenRect.Active = true;
			UnityEngine.GUILayout.BeginArea(screenRect.Rect);
		}
		public void Dispose()
		{
			UnityEngine.GUILayout.EndArea();
		}
	}
}
