/*
 * Checks angle wrapping in Angle.Deg.Normalize, the Rect extensions Section and ClampToNormalized,
 * and the end points and peak of Path.Parabola.
 */
using HardCore.Unity.Math;
using HardCore.Unity.MathExtensions;
using UnityEngine;
using Xunit;
using OutOfBounds = HardCore.Unity.Math.Rect.OutOfBounds;

namespace Precinct.Tests.Unity {
	public class MathTests {
		/// <summary>
		/// 360 wraps to 0 and -90 to 270 in [0,360); -180 and 540 both land on 180, so the signed
		/// range includes +180 and excludes -180.
		/// </summary>
		[Theory]
		[InlineData(360f, Angle.Deg.Range.ZeroTo360, 0f)]
		[InlineData(-90f, Angle.Deg.Range.ZeroTo360, 270f)]
		[InlineData(-180f, Angle.Deg.Range.Neg180To180, 180f)]
		[InlineData(540f, Angle.Deg.Range.Neg180To180, 180f)]
		public void AngleNormalizesIntoItsRange(float angle, Angle.Deg.Range range, float expected) {
			Assert.Equal(expected, Angle.Deg.Normalize(angle, range));
		}

		[Fact]
		public void AngleNormalizesAroundACentreAndRejectsInfinity() {
			// With centre 0 the result is within 180 of it: 350 - 360 = -10.
			Assert.Equal(-10f, Angle.Deg.Normalize(350f, 0f));
			Assert.Throws<System.ArgumentOutOfRangeException>(() => Angle.Deg.Normalize(float.PositiveInfinity, Angle.Deg.Range.ZeroTo360));
		}

		[Fact]
		public void SectionScalesANormalizedRectAndChecksItsEdges() {
			var screen = new UnityEngine.Rect(10f, 20f, 100f, 50f);
			// Section maps a normalized rect into the screen rect: x = 10 + 0.5·100 = 60, width
			// 0.5·100 = 50, y = 20, height 1·50 = 50.
			Assert.Equal(new UnityEngine.Rect(60f, 20f, 50f, 50f), screen.Section(new UnityEngine.Rect(0.5f, 0f, 0.5f, 1f)));
			var tall = new UnityEngine.Rect(0f, -0.5f, 1f, 2f);
			Assert.Throws<System.ArgumentException>(() => screen.Section(tall));
			// With Top and Bottom allowed out of bounds, y = 20 + (-0.5)·50 = -5 and height 2·50 =
			// 100; without the flags the same rect throws.
			Assert.Equal(new UnityEngine.Rect(10f, -5f, 100f, 100f), screen.Section(tall, OutOfBounds.Top | OutOfBounds.Bottom));
			// Allowing only Top still rejects a rect that leaves the unit square on the left.
			Assert.Throws<System.ArgumentException>(() => screen.Section(new UnityEngine.Rect(-0.5f, 0f, 1f, 1f), OutOfBounds.Top));
		}

		[Fact]
		public void ClampToNormalizedCutsEachEdgeToTheUnitSquare() {
			// x from -0.5 to 1.5 becomes 0 to 1 and y from 0.25 to 2.25 becomes 0.25 to 1.
			Assert.Equal(UnityEngine.Rect.MinMaxRect(0f, 0.25f, 1f, 1f), new UnityEngine.Rect(-0.5f, 0.25f, 2f, 2f).ClampToNormalized());
		}

		[Fact]
		public void ParabolaRunsFromStartOverItsPeakToEnd() {
			var path = new Path.Parabola(new Vector3(0f, 0f, 0f), new Vector3(7f, 5f, 0f), 3f, 1f);
			Assert.Equal(new Vector3(0f, 0f, 0f), path.GetParametrizedLocation(0f));
			Assert.Equal(new Vector3(7f, 5f, 0f), path.GetParametrizedLocation(1f));
			// The peak is the arc's top: climbs of 6 and 1 put it sqrt(6) / (sqrt(6) + 1) of the way along.
			Assert.Equal(6f, path.GetParametrizedLocation(Mathf.Sqrt(6f) / (Mathf.Sqrt(6f) + 1f)).y, 3);
		}
	}
}
