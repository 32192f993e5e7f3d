/*
 * Checks that a RectTweenPosition moves a RectTransform's anchoredPosition in proportion to
 * elapsed frame time. It must fire onFinishedEvent exactly once on arrival and then disable
 * itself, and PlayReverse partway through must send it back to from. Each test gets a fresh
 * Engine.Reset and a freshly built tween from the constructor.
 */
using UnityEngine;
using UnityEngineHost;
using Xunit;

namespace Precinct.Tests.Scene {
	public class TweenTests {
		RectTweenPosition tween;
		RectTransform rect;
		/// <summary>
		/// Counts onFinishedEvent calls, so the tests can tell a single finish from a repeated one.
		/// </summary>
		int finished;

		/// <summary>A panel tweened from (0,0) to (100,50) over one second, as the dialogs set theirs up.</summary>
		public TweenTests() {
			Engine.Reset();
			tween = new GameObject("Panel", typeof(RectTransform)).AddComponent<RectTweenPosition>();
			rect = (RectTransform)tween.transform;
			tween.from = Vector2.zero;
			tween.to = new Vector2(100f, 50f);
			tween.duration = 1f;
			tween.onFinishedEvent.AddListener(() => finished++);
			tween.ResetAndPlay(true);
		}

		void AssertAt(float x, float y) {
			Assert.Equal(x, rect.anchoredPosition.x, 3);
			Assert.Equal(y, rect.anchoredPosition.y, 3);
		}

		[Fact]
		public void MovesFromToOverItsDurationAndFinishesOnce() {
			// A quarter of the one-second duration gives a quarter of (100,50), which is
			// (25,12.5); after the next half second, 0.75 of it gives (75,37.5).
			Engine.Frame(0.25f);
			AssertAt(25f, 12.5f);
			Engine.Frame(0.5f);
			AssertAt(75f, 37.5f);
			Assert.Equal(0, finished);
			// The elapsed time is now 1.25 s, past the duration, so the position stops at to
			// rather than overshooting.
			Engine.Frame(0.5f);
			AssertAt(100f, 50f);
			Assert.Equal(1, finished);
			Assert.False(tween.enabled);
			Engine.Frame(0.5f);
			Assert.Equal(1, finished);
		}

		[Fact]
		public void PlayedInReverseMidwayGoesBackToFrom() {
			Engine.Frame(0.5f);
			// The tween is at (50,25) here; reversing walks back 25 per quarter second and
			// finishes on reaching from.
			tween.PlayReverse();
			Engine.Frame(0.25f);
			AssertAt(25f, 12.5f);
			Engine.Frame(0.25f);
			AssertAt(0f, 0f);
			Assert.Equal(1, finished);
		}
	}
}
