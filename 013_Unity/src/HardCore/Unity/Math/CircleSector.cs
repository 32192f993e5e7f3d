/*
 * Keeps a heading in degrees inside or outside the arc from Min to Max, as Region selects, and
 * moves a heading on the wrong side to whichever bound is nearer.
 */
using System;
using UnityEngine;

namespace HardCore.Unity.Math {
    [Serializable]
    public class CircleSector {
        public enum RegionIs {
            Included,
            Excluded,
        } // RegionIs
        public const float MinLimit = 0;
        public const float MaxLimit = 359.999f;

        public RegionIs Region;

        [SerializeField][HideInInspector] float min = MinLimit;
        [SerializeField][HideInInspector] float max = MaxLimit;
        /// <summary>
        /// Min is clamped to [0, Max] and Max to [Min, 359.999], so Min never exceeds Max; to move
        /// the whole range upward, set Max first or Min gets clamped to the old Max.
        /// </summary>
        public float   Min {
            get {
                return min;
            }
            set {
                min = Mathf.Clamp(value, MinLimit, Max);
            }
        }

        public float Max {
            get {
                return max;
            }
            set {
                max = Mathf.Clamp(value, Min, MaxLimit);
            }
        }

        public float Clamp(float heading) {
            bool clamped = false;
            switch (Region) {
                case RegionIs.Included:
                    // A heading equal to a bound passes in both modes: with Excluded, Min 90 and
                    // Max 180, a heading of 100 is moved but 90 is kept.
                    clamped = heading < Min || heading > Max;
                    break;
                case RegionIs.Excluded:
                    clamped = heading > Min && heading < Max;
                    break;
            }

            if (clamped) {
                var hMin = Angle.Deg.Normalize(Min, heading);
                var hMax = Angle.Deg.Normalize(Max, heading);
                heading = Mathf.Abs(hMin - heading) < Mathf.Abs(hMax - heading) ? hMin : hMax;
            }

            return heading;
        }

        public bool Clamp(ref float heading) {
            float oldHeading = heading;
            heading = Clamp(heading);
            return heading != oldHeading;
        }
    } // class CircleSector
} // namespace HardCore.Unity.Math
