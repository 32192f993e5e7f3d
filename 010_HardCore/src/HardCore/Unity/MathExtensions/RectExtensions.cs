using System;
using UnityEngine;

namespace HardCore.Unity.MathExtensions
{
    public static class RectExtensions
    {
        /// <summary>
        /// Determines whether the specified corner is an x min corner.
        /// </summary>
        /// <returns><c>true</c> if the specified corner has an x-coordinate that equals rect.xMin; otherwise, <c>false</c>.</returns>
        /// <param name="corner">Corner.</param>
        public static bool IsXMin(this HardCore.Unity.Math.Rect.Corner corner)
        {
            // Treats xMax_yMin as holding the x bit, so any corner sharing no bit with it counts
            // as x min. This needs xMin_yMin and xMin_yMax to share no bit with xMax_yMin.
            return (corner & HardCore.Unity.Math.Rect.Corner.xMax_yMin) == 0;
        }

        /// <summary>
        /// Determines whether the specified corner is an x max corner.
        /// </summary>
        /// <returns><c>true</c> if the specified corner has an x-coordinate that equals rect.xMax; otherwise, <c>false</c>.</returns>
        /// <param name="corner">Corner.</param>
        public static bool IsXMax(this HardCore.Unity.Math.Rect.Corner corner)
        {
            // Any value with the xMax_yMin bit set is x max, including combinations that are not
            // single corners.
            return (corner & HardCore.Unity.Math.Rect.Corner.xMax_yMin) != 0;
        }

        /// <summary>
        /// Determines whether the specified corner is an y min corner.
        /// </summary>
        /// <returns><c>true</c> if the specified corner has a y-coordinate that equals rect.yMin; otherwise, <c>false</c>.</returns>
        /// <param name="corner">Corner.</param>
        public static bool IsYMin(this HardCore.Unity.Math.Rect.Corner corner)
        {
            // Uses xMin_yMax as the y bit, which mirrors how IsXMin uses xMax_yMin.
            return (corner & HardCore.Unity.Math.Rect.Corner.xMin_yMax) == 0;
        }

        /// <summary>
        /// Determines whether the specified corner is an y max corner.
        /// </summary>
        /// <returns><c>true</c> if the specified corner has a y-coordinate that equals rect.yMax; otherwise, <c>false</c>.</returns>
        /// <param name="corner">Corner.</param>
        public static bool IsYMax(this HardCore.Unity.Math.Rect.Corner corner)
        {
            return (corner & HardCore.Unity.Math.Rect.Corner.xMin_yMax) != 0;
        }

        /// <summary>
        /// Gets the corner at the speciifed position.
        /// </summary>
        /// <returns>The corner xMin_yMin, xMin_yMax, xMax_yMax or xMax_yMin.</returns>
        /// <param name="rect">Rect.</param>
        /// <param name="corner">Corner.</param>
        public static Vector2 Corner(this Rect rect, HardCore.Unity.Math.Rect.Corner corner)
        {
            // Compares against named corners rather than testing bits. Any value other than the
            // two xMin corners takes xMax, and any value other than the two yMin corners takes
            // yMax.
            return new Vector2(
                corner == HardCore.Unity.Math.Rect.Corner.xMin_yMin || corner == HardCore.Unity.Math.Rect.Corner.xMin_yMax ? rect.xMin : rect.xMax,
                corner == HardCore.Unity.Math.Rect.Corner.xMin_yMin || corner == HardCore.Unity.Math.Rect.Corner.xMax_yMin ? rect.yMin : rect.yMax
            );
        }

        /// <summary>
        /// Returns a dictionary containing all four corners of the rectangle indexed under their corner identifiers.
        /// </summary>
        /// <returns>The corners.</returns>
        /// <param name="rect">Rect.</param>
        public static System.Collections.Generic.Dictionary<HardCore.Unity.Math.Rect.Corner, Vector2> Corners(this Rect rect)
        {
            // A fresh dictionary is built on each call. Callers may change it without affecting
            // the rect.
            System.Collections.Generic.Dictionary<HardCore.Unity.Math.Rect.Corner, Vector2> corners = new System.Collections.Generic.Dictionary<HardCore.Unity.Math.Rect.Corner, Vector2>();

            // Corners are added counterclockwise from xMin_yMin. Add throws on a duplicate key, so
            // each corner must be listed only once.
            corners.Add(HardCore.Unity.Math.Rect.Corner.xMin_yMin, new Vector2(rect.xMin, rect.yMin));
            corners.Add(HardCore.Unity.Math.Rect.Corner.xMin_yMax, new Vector2(rect.xMin, rect.yMax));
            corners.Add(HardCore.Unity.Math.Rect.Corner.xMax_yMax, new Vector2(rect.xMax, rect.yMax));
            corners.Add(HardCore.Unity.Math.Rect.Corner.xMax_yMin, new Vector2(rect.xMax, rect.yMin));

            return corners;
        }

        /// <summary>
        /// Gets the given normalized point within the rectangle.
        /// </summary>
        /// <returns>Returns the point described in normalized vector.</returns>
        /// <param name="rect">Rect.</param>
        /// <param name="normalizedPoint">2D vector describing a normalized point within the rectangle.</param>
        public static Vector2 Point(this Rect rect, Vector2 normalizedPoint)
        {
            return Point(rect, normalizedPoint.x, normalizedPoint.y);
        }

        /// <summary>
        /// Gets the given normalized point within the rectangle.
        /// </summary>
        /// <returns>The point.</returns>
        /// <param name="rect">Rect.</param>
        /// <param name="normalizedX">x value describing a normalized distance in x direction withing the rectangle.</param>
        /// <param name="normalizedY">Y value describing a normalized distance in y direction withing the rectangle.</param>
        public static Vector2 Point(this Rect rect, float normalizedX, float normalizedY)
        {
            // Values outside 0..1 are not clamped and give points outside the rect. For rect (10,
            // 20, 100, 50) and (0.5, 0.5) the result is (60, 45).
            return new Vector2(
                rect.xMin + normalizedX * rect.width,
                rect.yMin + normalizedY * rect.height
            );
        }

        /// <summary>
        /// Returns the normalized distance for the given point in the rectangle.
        /// </summary>
        /// <returns>Returns a point inside the rectangle as normalized distance form the top left corner.</returns>
        /// <param name="rect">Rect.</param>
        /// <param name="rectPoint">Rectangle point.</param>
        public static Vector2 NormalizedPoint(this Rect rect, Vector2 rectPoint)
        {
            // Inverse of Point. A zero width or height divides by zero and gives infinity or NaN
            // in that axis. For rect (10, 20, 100, 50) and point (60, 45) the result is (0.5,
            // 0.5).
            return new Vector2(
                (rectPoint.x - rect.xMin) / rect.width,
                (rectPoint.y - rect.yMin) / rect.height
            );
        }

        /// <summary>
        /// Returns the normalized distance for the given point in the rectangle.
        /// </summary>
        /// <returns>Returns a point inside the rectangle as normalized distance form the top left corner.</returns>
        /// <param name="rect">Rect.</param>
        /// <param name="rectX">x value of a point inside the rectangle.</param>
        /// <param name="rectY">y value of a point inside the rectangle.</param>
        public static Vector2 NormalizedPoint(this Rect rect, float rectX, float rectY)
        {
            return new Vector2(
                (rectX - rect.xMin) / rect.width,
                (rectY - rect.yMin) / rect.height
            );
        }

        /// <summary>
        /// Returns a point inside the rectangle in Vector2 form.
        /// </summary>
        /// <returns>An arbitrary point inside the given rectangle.</returns>
        /// <param name="rect">Rectangle.</param>
        public static Vector2 RandomPoint(this Rect rect)
        {
            // Random.Range with float arguments may return either bound, so points on the edges
            // are possible.
            return new Vector2(
                UnityEngine.Random.Range(rect.xMin, rect.xMax),
                UnityEngine.Random.Range(rect.yMin, rect.yMax)
            );
        }

        /// <summary>
        /// Returns the min corner (top left) of a rectangle in Vector2 form.
        /// </summary>
        /// <returns>The min.</returns>
        /// <param name="rect">Rectangle.</param>
        public static Vector2 Min(this Rect rect)
        {
            return new Vector2(
                rect.xMin,
                rect.yMin
            );
        }

        /// <summary>
        /// Returns the max corner (bottom right) of a rectangle in Vector2 form.
        /// </summary>
        /// <returns>The max.</returns>
        /// <param name="rect">Rectangle.</param>
        public static Vector2 Max(this Rect rect)
        {
            return new Vector2(
                rect.xMax,
                rect.yMax
            );
        }

        /// <summary>
        /// Return the size of a rectangle in Vector2 form.
        /// </summary>
        /// <returns>The size.</returns>
        /// <param name="rect">Rectangle.</param>
        public static Vector2 Size(this Rect rect)
        {
            return new Vector2(
                rect.width,
                rect.height
            );
        }

        /// <summary>
        /// Flips a rectangle vertically within HardCore.Unity.Math.Rect.Identity.
        /// </summary>
        /// <returns>The vertical.</returns>
        /// <param name="rect">Rectangle.</param>
        public static Rect FlipVertical(this Rect rect)
        {
            return rect.FlipVertical(HardCore.Unity.Math.Rect.Identity);
        }

        /// <summary>
        /// Flips a rectangle vertically within a given rectangle.
        /// </summary>
        /// <returns>The vertical.</returns>
        /// <param name="rect">Rectangle.</param>
        /// <param name="withinRect">Within rect.</param>
        public static Rect FlipVertical(this Rect rect, Rect withinRect)
        {
            // Mirrors the distance from the lower edge onto the upper edge; size is kept. Within
            // (0, 0, 1, 1), a rect with y 0.1 and height 0.3 moves to y = 1 - 0.1 - 0.3 = 0.6.
            return new Rect(
                rect.xMin,
                withinRect.yMax - (rect.yMin - withinRect.yMin) - rect.height,
                rect.width,
                rect.height
            );
        }

        /// <summary>
        /// Flips a rectangle horizontally within HardCore.Unity.Math.Rect.Identity.
        /// </summary>
        /// <returns>The horizontal.</returns>
        /// <param name="rect">Rectangle.</param>
        public static Rect FlipHorizontal(this Rect rect)
        {
            return rect.FlipHorizontal(HardCore.Unity.Math.Rect.Identity);
        }

        /// <summary>
        /// Flips a rectangle horizonatlly within a given rectangle.
        /// </summary>
        /// <returns>The horizontal.</returns>
        /// <param name="rect">Rectangle.</param>
        /// <param name="withinRect">Within rect.</param>
        public static Rect FlipHorizontal(this Rect rect, Rect withinRect)
        {
            // The same mirroring as FlipVertical, applied along x. Within (0, 0, 1, 1), x 0.2 with
            // width 0.5 becomes 0.3.
            return new Rect(
                withinRect.xMax - (rect.xMin - withinRect.xMin) - rect.width,
                rect.yMin,
                rect.width,
                rect.height
            );
        }

        /// <summary>
        /// Interprets the given rectangle as a section inside the given whole rectangle.
        /// </summary>
        /// <returns>The section.</returns>
        /// <param name="rect">The full rectangle which is used as reference.</param>
        /// <param name="normalizedSection">The normalized section describing position (xMin and yMin) and size (width and height) of the section.</param>
        public static Rect Section(this Rect rect, Rect normalizedSection)
        {
            return rect.Section(normalizedSection, HardCore.Unity.Math.Rect.OutOfBounds.Disallow);
        }

        /// <summary>
        /// Interprets the given rectangle as a section inside the given whole rectangle.
        /// </summary>
        /// <returns>The section.</returns>
        /// <param name="rect">The full rectangle which is used as reference.</param>
        /// <param name="normalizedSection">The normalized section describing position (xMin and yMin) and size (width and height) of the section.</param>
        /// <param name="outOfBounds">Configuration how to handle the case when the section does not fall within the range 0.0 to 1.0.</param>
        public static Rect Section(this Rect rect, Rect normalizedSection, HardCore.Unity.Math.Rect.OutOfBounds outOfBounds)
        {
            // The 0.00001 tolerance lets edges that drift slightly past 0 or 1 through float error
            // still pass. Values that are clearly outside the range throw.
            if (outOfBounds != HardCore.Unity.Math.Rect.OutOfBounds.Allow &&
                (normalizedSection.xMin < -0.00001f ||
                    normalizedSection.xMax > 1.00001f ||
                    (normalizedSection.yMin < -0.00001f && (outOfBounds & HardCore.Unity.Math.Rect.OutOfBounds.Top) == 0) ||
                    (normalizedSection.yMax > 1.00001f && (outOfBounds & HardCore.Unity.Math.Rect.OutOfBounds.Bottom) == 0))
                )
            {
                throw new ArgumentException("Invalid section " + normalizedSection.ToString("0.000000") + ": all edges must be in the range [0.0, 1.0]!", "normalizedSection");
            }

            // With Allow (or Top/Bottom for those edges) the section may extend past
            // rect. For rect (10, 20, 100, 50) and section (0.5, 0, 0.5, 1) the result is (60, 20,
            // 50, 50).
            return new Rect(
                rect.xMin + normalizedSection.xMin * rect.width,
                rect.yMin + normalizedSection.yMin * rect.height,
                normalizedSection.width * rect.width,
                normalizedSection.height * rect.height
            );
        }

        /// <summary>
        /// Applies the inverse of Section(Rect normalizedSection). Interpretes targetRect as a conrete part / sub rect of rect and then returns a normalized
        /// representation of the part in reference to rect.
        /// </summary>
        /// <returns>The normalized section.</returns>
        /// <param name="fullRect">Rect.</param>
        /// <param name="targetRect">Sub rect.</param>
        public static Rect NormalizedSection(this Rect fullRect, Rect targetRect)
        {
             // Because Section with Disallow checks the range, a result from this method outside
             // 0..1 will throw when passed back to Section.
             return fullRect.NormalizedSection(targetRect.xMin, targetRect.yMin, targetRect.width, targetRect.height);
        }

        /// <summary>
        /// Applies the inverse of Section(Rect normalizedSection). Interpretes the given xMin, yMin, width and height as a concrete part
        /// / sub rect of the given rect and then returns a normalized representation of the part in reference to rect.
        /// </summary>
        /// <returns>The normalized section.</returns>
        /// <param name="fullRect">Rect.</param>
        /// <param name="xMin">The xMin of the concrete part / sub rect.</param>
        /// <param name="yMin">The yMin of the concrete part / sub rect.</param>
        /// <param name="width">The width of the concrete part / sub rect.</param>
        /// <param name="height">The height of the concrete part / sub rect.</param>
        public static Rect NormalizedSection(this Rect fullRect, float xMin, float yMin, float width, float height)
        {
             // A zero-sized fullRect divides by zero. For full (10, 20, 100, 50) and part (60, 20,
             // 50, 50) the result is (0.5, 0, 0.5, 1).
             return new Rect(
                (xMin - fullRect.xMin) / fullRect.width,
                (yMin - fullRect.yMin) / fullRect.height,
                width / fullRect.width,
                height / fullRect.height
            );
        }

        /// <summary>
        /// Offsets the specified rectangle by the given offset.
        /// </summary>
        /// <param name="rect">Rectangle.</param>
        /// <param name="offset">Offset.</param>
        public static Rect Offset(this Rect rect, Vector2 offset)
        {
            return new Rect(
                rect.xMin + offset.x,
                rect.yMin + offset.y,
                rect.width,
                rect.height
            );
        }

        /// <summary>
        /// Clamps x and y of the rectangle between 0 and 1.
        /// </summary>
        /// <returns>The to normalized.</returns>
        /// <param name="rect">Rectangle.</param>
        public static Rect ClampToNormalized(this Rect rect)
        {
            // Each edge is clamped separately. A rect lying wholly outside 0..1 ends up with min
            // above max, which gives a negative width or height.
            float xMin = Mathf.Max(rect.xMin, 0f);
            float xMax = Mathf.Min(rect.xMax, 1f);
            float yMin = Mathf.Max(rect.yMin, 0f);
            float yMax = Mathf.Min(rect.yMax, 1f);

            return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }

        /// <summary>
        /// Clamps this rectangle into the given rectangle.
        /// </summary>
        /// <returns>The to rect.</returns>
        /// <param name="rect">Rect.</param>
        /// <param name="clamp">Clamp.</param>
        public static Rect ClampToRect(this Rect rect, Rect clamp)
        {
            // Same per-edge intersection as ClampToNormalized. With no overlap, the width or
            // height comes out negative rather than zero.
            float xMin = Mathf.Max(rect.xMin, clamp.xMin);
            float xMax = Mathf.Min(rect.xMax, clamp.xMax);
            float yMin = Mathf.Max(rect.yMin, clamp.yMin);
            float yMax = Mathf.Min(rect.yMax, clamp.yMax);

            return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }
    }
}
