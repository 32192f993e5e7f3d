/*
 * Checks that a second HardCoreSingleton created during a scene load is deactivated at once and
 * destroyed by the next frame, while the first instance survives.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngineHost;
using Xunit;

namespace Precinct.Tests.Unity {
	public class SingletonTests {
		public SingletonTests() { Engine.Reset(); }

		[Fact]
		public void FirstInstanceSurvivesASceneLoadAndTheNextScenesCopyIsDestroyed() {
			var first = new GameObject("Audio", typeof(HardCoreSingleton));
			GameObject second = null;
			Engine.SceneLoader = name => second = new GameObject("Audio", typeof(HardCoreSingleton));
			try {
				SceneManager.LoadScene("Game");
			} finally {
				// The loader is cleared in finally so a failed load leaves no hook behind.
				Engine.SceneLoader = null;
			}
			Assert.False(second.activeSelf);
			Engine.Frame();
			// These are Unity's overloaded null checks, which become true once an object is
			// destroyed.
			Assert.True(first != null);
			Assert.True(second == null);
		}
	}
}
