using UnityEngine;
using System;
using System.Linq;
using HardCore.Unity.MathExtensions;

namespace HardCore.Unity.Math
{
	public static class Path
	{
		/// <summary>
		/// A concrete Parabola can be constructed from a given start
		/// and end point, and a desired starting and peek height.
		///
		/// Properties:
		/// Wherever two arbitrary points lie in space, each point
		/// will lie on a plane containing a unique parabola.
		///
		/// So, given two arbitrary points, there will always be a
		/// parabola containing a perfect height at a derived
		/// midpoint (exactly half way along the parabola).
		/// </summary>
		public class Parabola
		{
			/// <summary>
			/// The arc lies in the vertical plane through start and end; the peak is at least
			/// minHeight above the higher endpoint.
			/// </summary>
			public Parabola(Vector3 start, Vector3 end, float standardHeight, float minHeight)
			{
				this.start = start;
				this.end = end;

				/* 
				 * We can lay out the axes in 2D space with the start and end pointing horizontally.
				 *
				 * The Vector3 "peek" will translate to a Vector2 that can be used just like start and end:
				 * -- just make sure to use HorzMagnitude() to translate the added horizontal value properly to world coords.
				 */
				
				Debug.Log(Channel.Path, "Creating parabolic path from " + start + " to " + end);
				
				// Aims the peak standardHeight above the lower endpoint, then raises it if that is
				// not minHeight above the higher one; e.g. y 0 and 5, standard 3, min 1 gives a
				// peak at 6.
				float standardPeekHeight = Mathf.Min(start.y, end.y) + standardHeight;
				standardPeekHeight = Mathf.Max(standardPeekHeight, Mathf.Max(start.y, end.y) + minHeight);

				float standardStartHeight = standardPeekHeight - start.y; // relative to start
				if (standardStartHeight < minHeight)
					Debug.Warning($"Invalid parabola initialization: peek height does not exceed start height by enough: {standardPeekHeight} vs. {start.y}!");

				float standardEndHeight = standardPeekHeight - end.y;
				if (standardEndHeight < minHeight)
					Debug.Warning($"Invalid parabola initialization: peek height does not exceed end height by enough: {standardPeekHeight} vs. {end.y}!");

				// Places the peak horizontally in proportion to the square roots of the climbs on
				// each side; with climbs 6 and 1 it sits about 0.71 of the way along.
				float standardPeekX = Mathf.Sqrt(standardStartHeight) / (Mathf.Sqrt(standardStartHeight) + Mathf.Sqrt(standardEndHeight));
				float xMag = Vector.HorzMagnitude(end - start);
				Vector2 peek = new Vector2(standardPeekX * xMag, standardPeekHeight - start.y);
				Debug.Log(Channel.Path, "Parabolic peek relative to start: " + peek);
			
				Vector2 relEnd = new Vector2(xMag, end.y - start.y);
				Debug.Log(Channel.Path, "Parabolic end relative to start: " + relEnd);

				// Solves y = a*x^2 + b*x through the origin (start), the peak and the end; a zero
				// horizontal distance divides by zero here.
				a = (peek.x * relEnd.y - relEnd.x * peek.y) / (peek.x * relEnd.x * (relEnd.x - peek.x));
				b = (peek.y - a * peek.x*peek.x) / peek.x;
			}
			
			public Vector3 GetParametrizedLocation(float t)
			{
				Debug.Assert(t >= 0f && t <= 1f, "Invalid parameter (0 <= t <= 1): " + t);
				// Clamps after the assert so release builds still stay on the arc.
				t = Mathf.Clamp01(t);

				Vector3 horzDiff = new Vector3(end.x - start.x, 0f, end.z - start.z);
				
				/*
				 * "horzDiff" is now the full magnitude of the x-axis, just convert the
				 * full x-coordinate [0, magnitude] to [0, 1] range:
				 */
				float xMag = t * horzDiff.magnitude;

				// And compute the parabola value to get the final y-coordinate.
				float yMag = a * xMag*xMag + b * xMag; // assuming c = 0

				// Final relative (to start) coordinate:
				Vector2 point = new Vector2(xMag, yMag);

				// Normalize the horz difference to convert "point" into a 3D vector along start-to-end:
				return start + point.x * (horzDiff.normalized) + point.y * Vector3.up;
			}
			
			private readonly Vector3 start;
			private readonly Vector3 end;
			private readonly float a;
			private readonly float b;
		}
	}
}
