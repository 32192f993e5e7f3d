// Convenience functions for dealing with angles

using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HardCore.Unity.Math
{
	public static class Angle
	{
		public static class Deg
		{
			public enum Range
			{
				ZeroTo360,
				Neg180To180
			}
			
			/// <summary>
			/// Public and mutable; Rad.Epsilon is derived from it once when Rad is initialized, so
			/// later changes here do not reach Rad.Epsilon.
			/// </summary>
			public static float Epsilon = 0.1f;
			
			/* Radians <-> Degrees conversion: */
			
			public static float ToRad(float deg)
			{
				return deg * Mathf.PI / 180;
			}
			
			/*
			 * Normalize the given angle (in degrees) to the provided 
			 * range (0-360 or -180-180)
			 */
			public static float Normalize(float angle, Range range)
			{
				// Infinity must be rejected because subtracting 360 from it leaves it unchanged,
				// so the loops below would never end.
				if (float.IsInfinity(angle) || float.IsNaN(angle))
				{
					throw new ArgumentOutOfRangeException("angle", "Invalid angle: cannot normalize " + angle);
				}
				
				switch (range)
				{
				case Range.ZeroTo360:
					// Result lies in [0, 360): 725 becomes 365 then 5, and -30 becomes 330; the
					// loops run once per full turn removed.
					while (angle >= 360f)
						angle -= 360f;
					while (angle < 0f)
						angle += 360f;
					break;

				case Range.Neg180To180:
					// Result lies in (-180, 180]: 190 becomes -170, 180 stays, and -180 becomes
					// 180.
					while (angle > 180f)
						angle -= 360f;
					while (angle <= -180f)
						angle += 360f;
					break;

				default:
					// An unlisted enum value is reported and the angle comes back unchanged.
					Debug.Error("Unhandled range: " + range);
					break;
				}
				
				return angle;
			}
			
			/*
			 * Normalize the given angle (in degrees) to within
			 * 180 degrees of the provided center angle
			 */
			public static float Normalize(float angle, float centerAngle)
			{
				// Shifts the difference into (-180, 180] and then adds the center back: angle -100
				// with center 90 gives a difference of -190, then 170, then 260.
				float normDiff = Normalize(angle - centerAngle, Angle.Deg.Range.Neg180To180);
				return normDiff + centerAngle;
			}
			
			public static IEnumerable<float> Normalize(IEnumerable<float> angles, Range range)
			{
				// Lazily evaluated: each angle is normalized, and may throw, only when the
				// sequence is enumerated.
				foreach (float angle in angles)
				{
					yield return Normalize(angle, range);
				}
			}
			
			public static IEnumerable<float> Normalize(IEnumerable<float> angles, float centerAngle)
			{
				foreach (float angle in angles)
				{
					yield return Normalize(angle, centerAngle);
				}
			}
			
			
			#region Angle functions
			
			public static float GetXYHeading(Vector3 vector)
			{
				// Degrees counterclockwise from +x toward +y, within [-180, 180].
				return Rad.ToDeg(Rad.GetXYHeading(vector));
			}
			
			public static float GetXYHeading(Vector3 from, Vector3 to)
			{
				return Deg.GetXYHeading(to - from);
			}
			
			public static float GetXZHeading(Vector3 vector)
			{
				return Rad.ToDeg(Rad.GetXZHeading(vector));
			}
			
			public static float GetXZHeading(Vector3 from, Vector3 to)
			{
				return Deg.GetXZHeading(to - from);
			}
			
			public static float GetPitch(Vector3 vector)
			{
				// Positive when the vector points downward: (0, -1, 1) gives 45.
				return Rad.ToDeg(Rad.GetPitch(vector));
			}
			
			public static float GetPitch(Vector3 from, Vector3 to)
			{
				return Deg.GetPitch(to - from);
			}
			
			#endregion // Angle functions
		}
		
		public class Rad
		{
			public enum RangeRad
			{
				ZeroTo2PI,
				NegPIToPI
			}
			
			public static float Epsilon = Deg.ToRad(Deg.Epsilon);
			
			/* Radians <-> Degrees conversion: */
			
			public static float ToDeg(float rad)
			{
				return rad * 180 / Mathf.PI;
			}
			
			/*
			 * Normalize the given angle (in radians) to the provided 
			 * range (0-2PI or -PI-PI)
			 */
			public static float NormalizeRad(float angle, RangeRad range)
			{
				// Same rejection as the degree version: an infinite angle would keep the loops
				// below running forever.
				if (float.IsInfinity(angle) || float.IsNaN(angle))
				{
					throw new ArgumentOutOfRangeException("angle", "Invalid angle: cannot normalize " + angle);
				}
				
				switch (range)
				{
				case RangeRad.ZeroTo2PI:
					// Result lies in [0, 2PI); the NegPIToPI case below gives (-PI, PI], matching
					// the degree ranges.
					while (angle >= 2*Mathf.PI)
						angle -= 2*Mathf.PI;
					while (angle < 0f)
						angle += 2*Mathf.PI;
					break;
					
				case RangeRad.NegPIToPI:
					while (angle > Mathf.PI)
						angle -= 2*Mathf.PI;
					while (angle <= -Mathf.PI)
						angle += 2*Mathf.PI;
					break;

				default:
					Debug.Error("Unhandled range: " + range);
					break;
				}
				
				return angle;
			}

			#region Angle functions
			
			public static float GetXYHeading(Vector3 vector)
			{
				return Mathf.Atan2(vector.y, vector.x);
			}
			
			public static float GetXYHeading(Vector3 from, Vector3 to)
			{
				return GetXYHeading(to - from);
			}
			
			public static float GetXZHeading(Vector3 vector)
			{
				// Measures from +x toward +z in the horizontal plane; y is ignored.
				return Mathf.Atan2(vector.z, vector.x);
			}
			
			public static float GetXZHeading(Vector3 from, Vector3 to)
			{
				return GetXZHeading(to - from);
			}
			
			public static float GetPitch(Vector3 vector)
			{
				Vector2 horzVector = new Vector2(vector.x, vector.z);
				// Atan2 of the negated height over the non-negative horizontal length keeps the
				// result within [-PI/2, PI/2]; a zero vector gives zero.
				return Mathf.Atan2(-vector.y, horzVector.magnitude);
			}
			
			public static float GetPitch(Vector3 from, Vector3 to)
			{
				return GetPitch(to - from);
			}
			
			#endregion // Angle functions
		}
		
		
		/* Quaternion extensions */
		
		public static class Quaternion
		{
			public static Vector3 ForwardVector(UnityEngine.Quaternion rotation)
			{
				// Third column of the rotation matrix, i.e. the rotated +z axis for a unit
				// quaternion; identity (0, 0, 0, 1) gives (0, 0, 1).
				return new Vector3(
					2f * (rotation.x * rotation.z + rotation.w * rotation.y),
					2f * (rotation.y * rotation.z - rotation.w * rotation.x),
					1f - 2f * (rotation.x * rotation.x + rotation.y * rotation.y)
				);
			}
			
			public static Vector3 UpVector(UnityEngine.Quaternion rotation)
			{
				// Second column of the rotation matrix: the rotated +y axis for a unit quaternion.
				return new Vector3(
					2f * (rotation.x * rotation.y - rotation.w * rotation.z),
					1f - 2f * (rotation.x * rotation.x + rotation.z * rotation.z),
					2f * (rotation.y * rotation.z + rotation.w * rotation.x)
				);
			}
			
			public static Vector3 RightVector(UnityEngine.Quaternion rotation)
			{
				// First column of the rotation matrix: the rotated +x axis for a unit quaternion.
				return new Vector3(
					1 - 2f * (rotation.y * rotation.y + rotation.z * rotation.z),
					2f * (rotation.x * rotation.y + rotation.w * rotation.z),
					2f * (rotation.x * rotation.z - rotation.w * rotation.y)
				);
			}
		}
	}
}
