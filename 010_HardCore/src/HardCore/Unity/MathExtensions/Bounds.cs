using UnityEngine;

namespace HardCore.Unity.MathExtensions
{
	public static class BoundsExtensions
	{
		public static Rect XYRect(this Bounds bounds)
		{
			return HardCore.Unity.Math.Bounds.BoundsXYRect(bounds);
		}

		public static Vector2 Clamp(this Bounds bounds, Vector2 point)
		{
			return HardCore.Unity.Math.Bounds.Clamp(bounds, point);
		}

		/// <summary>
		/// Returns a new Bounds whose edges have been shrunk inward by the
		/// provided values. The bounds Z values will remain unchanged.
		/// Negative values will cause the edge to expand outward.
		/// </summary>
		public static Bounds TrimEdges(this Bounds bounds, Vector2 edgeSize)
		{
			return HardCore.Unity.Math.Bounds.TrimEdges(bounds, edgeSize);
		}
	}
}

namespace HardCore.Unity.Math
{
	public static class Bounds
	{
		public static UnityEngine.Rect BoundsXYRect(UnityEngine.Bounds bounds)
		{
			// Passes min.y as the min argument and max.y as the max, so the resulting Rect has a
			// non-negative height.
			return UnityEngine.Rect.MinMaxRect(bounds.min.x, bounds.min.y, bounds.max.x, bounds.max.y);
		}

		/* Bounds */
		public static Vector2 Clamp(UnityEngine.Bounds bounds, Vector2 point)
		{
			return new Vector2(Mathf.Clamp(point.x, bounds.min.x, bounds.max.x), Mathf.Clamp(point.y, bounds.min.y, bounds.max.y));
		}
		
		/// <summary>
		/// Returns a new Bounds whose edges have been shrunk inward by the
		/// provided values. The bounds Z values will remain unchanged.
		/// Negative values will cause the edge to expand outward.
		/// </summary>
		public static UnityEngine.Bounds TrimEdges(this UnityEngine.Bounds bounds, Vector2 edgeSize)
		{
			// Both opposite edges move by edgeSize, so the size shrinks by twice that; the cast
			// leaves z as 0, so size.z is kept.
			return new UnityEngine.Bounds(bounds.center, bounds.size - (Vector3)(edgeSize * 2f));
		}
	}
}
