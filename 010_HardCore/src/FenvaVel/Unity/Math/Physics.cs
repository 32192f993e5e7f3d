using System;
using UnityEngine;

namespace FenvaVel.Unity.Math
{
    public static class Physics
    {
        /// <summary>
        /// Calculates the maximum achievable speed to accelerate to a certain point
        /// </summary>
        /// <param name="distance">The distance to span while accelerating.</param>
        /// <param name="acceleration">The acceleration to use for the speed-up. Must be positive.</param>
        /// <returns>How fast you can go.</returns>
        public static float MaxSpeedToLocation(float distance, float acceleration)
        {
            // From v² = 2·a·d, scaled by 1.1 inside the root, so the speed is about 4.9% higher.
            // For a = 2 and d = 10 the result is √44 ≈ 6.63 rather than 6.32. A negative product
            // gives NaN.
            return Mathf.Sqrt(2f * acceleration * distance * 1.1f); // 1.1f margin
        }
    }
}
