/*
 * Exposes the forward, up and right axes of a Quaternion as extension methods; each forwards
 * unchanged to the matching function in Angle.Quaternion.
 */
using UnityEngine;
using HardCore.Unity.Math;
using HardCore.Unity.MathExtensions;

namespace HardCore.Unity.Extensions
{
	public static class QuaternionExtensions
	{
		public static Vector3 ForwardVector(this Quaternion rotation)
		{
			return Angle.Quaternion.ForwardVector(rotation);
		}
		
		public static Vector3 UpVector(this Quaternion rotation)
		{
			return Angle.Quaternion.UpVector(rotation);
		}
		
		public static Vector3 RightVector(this Quaternion rotation)
		{
			return Angle.Quaternion.RightVector(rotation);
		}
	}
}
