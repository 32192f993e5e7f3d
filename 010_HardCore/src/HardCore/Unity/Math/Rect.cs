using System;
using UnityEngine;

namespace HardCore.Unity.Math
{
	public static class Rect
	{
		/// <summary>
		/// Each corner combines the XMax and YMax bits; a clear bit means the min side on that
		/// axis.
		/// </summary>
		[Flags]
		public enum Corner
		{
			xMin_yMin = 0,
			xMin_yMax = YMax,
			xMax_yMax = XMax | YMax,
			xMax_yMin = XMax,
		}
		public const int XMax = 1 << 0;
		public const int YMax = 1 << 1;
		
		/// <summary>
		/// Top and Bottom let a section pass those edges only (GUI y grows downward).
		/// </summary>
		[Flags]
		public enum OutOfBounds { Disallow = 0, Top = 1 << 0, Bottom = 1 << 1, Allow = ~0 }
		
		
		/// <summary>
		/// The unit square from (0,0) to (1,1), used as the default rect for flipping.
		/// </summary>
		private static UnityEngine.Rect sIdentity = new UnityEngine.Rect(0f, 0f, 1f, 1f);
		public static UnityEngine.Rect Identity { get { return sIdentity; } }
		
		public static UnityEngine.Rect FromBoundsXY(UnityEngine.Bounds bounds)
		{
			// Same as Bounds.BoundsXYRect: min.y as the min argument and max.y as the max, so the
			// Rect has a non-negative height.
			return UnityEngine.Rect.MinMaxRect(bounds.min.x, bounds.min.y, bounds.max.x, bounds.max.y);
		}
	}
}
