/*
 * Vector helpers for rescaling to a length, per-component division, magnitude capping, magnitudes
 * that drop one axis, polar conversion and a signed angle between vectors. Clamp and Scaled2D
 * reuse Scaled, and the extension classes at the end forward to these static versions.
 */
using UnityEngine;
using HardCore.Unity.MathExtensions;

namespace HardCore.Unity.Math
{
	public static class Vector
	{
		public static Vector2 Scaled(Vector2 vec, float scale)
		{
			float magnitude = vec.magnitude;
			// A zero vector has no direction, so this returns zero instead of dividing by a zero
			// magnitude.
			return magnitude > 0f ? new Vector2(scale * vec.x / magnitude, scale * vec.y / magnitude) : Vector2.zero;
		}

		public static Vector3 Scaled(Vector3 vec, float scale)
		{
			float magnitude = vec.magnitude;
			return magnitude > 0f ? new Vector3(scale * vec.x / magnitude, scale * vec.y / magnitude, scale * vec.z / magnitude) : Vector3.zero;
		}

		public static Vector3 Scaled2D(Vector3 vec, float scale)
		{
			// vec is a struct copy, so zeroing z does not change the caller's vector.
			vec.z = 0f;
			return Scaled(vec, scale);
		}

		public static Vector2 InverseScaled(Vector2 vec, Vector2 scale)
		{
			return new Vector2(vec.x / scale.x, vec.y / scale.y);
		}

		public static Vector3 InverseScaled(Vector3 vec, Vector3 scale)
		{
			return new Vector3(vec.x / scale.x, vec.y / scale.y, vec.z / scale.z);
		}

		public static Vector3 Clamp(Vector3 vec, float maxMagnitude)
		{
			// Compares squared lengths to avoid a square root: (3, 4, 0) with max 2 has 25 > 4 and
			// becomes (1.2, 1.6, 0).
			if (vec.sqrMagnitude > maxMagnitude * maxMagnitude)
			{
				return Scaled(vec, maxMagnitude);
			}
			return vec;
		}

		public static float HorzMagnitude(Vector3 vec)
		{
			// Drops y, so only the x-z plane counts.
			return Mathf.Sqrt(vec.x * vec.x + vec.z * vec.z);
		}
		
		public static float HorzSqrMagnitude(Vector3 vec)
		{
			return vec.x * vec.x + vec.z * vec.z;
		}
		
		public static float TwoDMagnitude(Vector3 vec)
		{
			return Mathf.Sqrt(vec.x * vec.x + vec.y * vec.y);
		}
		
		public static float TwoDSqrMagnitude(Vector3 vec)
		{
			return vec.x * vec.x + vec.y * vec.y;
		}

		public static Vector2 FromPolar(float r, float degs)
		{
			float theta = Angle.Deg.ToRad(degs);
			// The angle runs counterclockwise from +x: r 2 at 90 degrees gives about (0, 2).
			return new Vector2(r * Mathf.Cos(theta), r * Mathf.Sin(theta));
		}

		/// <summary>
		/// Return the signed angle (in degrees) between two vectors, given a normal vector to determine the sign.
		///
		/// Note: vectors need not be normalized!
		/// </summary>
		public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 norm)
		{
			// Atan2 of the triple product over the dot product gives a result in [-180, 180], and
			// the lengths of v1 and v2 cancel; x to y with norm z gives 90.
			return Math.Angle.Rad.ToDeg(Mathf.Atan2(Vector3.Dot(norm, Vector3.Cross(v1, v2)), Vector3.Dot(v1, v2)));
		}
	}
}
namespace HardCore.Unity.MathExtensions
{
	public static class Vector2Extensions
	{
		public static Vector2 Scaled(this Vector2 vec, float scale)
		{
			return HardCore.Unity.Math.Vector.Scaled(vec, scale);
		}
		
		public static Vector2 InverseScaled(this Vector2 vec, Vector2 scale)
		{
			return HardCore.Unity.Math.Vector.InverseScaled(vec, scale);
		}
	}
	
	public static class Vector3Extensions
	{
		public static Vector3 Scaled(this Vector3 vec, float scale)
		{
			return HardCore.Unity.Math.Vector.Scaled(vec, scale);
		}
		
		public static Vector3 InverseScaled(this Vector3 vec, Vector3 scale)
		{
			return HardCore.Unity.Math.Vector.InverseScaled(vec, scale);
		}

		public static float AngleSigned(this Vector3 v1, Vector3 v2, Vector3 norm)
		{
			return HardCore.Unity.Math.Vector.AngleSigned(v1, v2, norm);
		}
	}
}
