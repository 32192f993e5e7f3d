/*
 * Clamps a 2D point to the x and y extents of a Bounds and mirrors points across the center of a
 * Rect. The extension-method forms forward to the static code or default to the unit rect.
 */
using UnityEngine;
using HardCore.Unity.MathExtensions;

namespace HardCore.Unity.Math
{
	public static class Point
	{
		public static Vector2 Clamp(Vector2 point, UnityEngine.Bounds bounds)
		{
			return new Vector2(Mathf.Clamp(point.x, bounds.min.x, bounds.max.x), Mathf.Clamp(point.y, bounds.min.y, bounds.max.y));
		}
	}
}

namespace HardCore.Unity.MathExtensions
{
	public static class PointExtensions
	{
		/* Bounds */
		public static Vector2 Clamp(this Vector2 point, Bounds bounds)
		{
			return HardCore.Unity.Math.Point.Clamp(point, bounds);
		}

		/* Rect */
		public static Vector2 FlipVertical(this Vector2 point)
		{
			return point.FlipVertical(Math.Rect.Identity);
		}
		
		public static Vector2 FlipVertical(this Vector2 point, Rect withinRect)
		{
			// Reflects y about the rect's middle, y' = yMax + yMin - y; in the unit Identity rect
			// 0.2 becomes 0.8.
			return new Vector2(point.x, withinRect.yMax - (point.y - withinRect.yMin));
		}
		
		public static Vector2 FlipHorizontal(this Vector2 point)
		{
			return point.FlipHorizontal(Math.Rect.Identity);
		}
		
		public static Vector2 FlipHorizontal(this Vector2 point, Rect withinRect)
		{
			return new Vector2(withinRect.xMax - (point.x - withinRect.xMin), point.y);
		}
	}
}
