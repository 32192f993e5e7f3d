/*
 * Checks the HardCore debug tools inside the Unity engine host: channel logging that reaches
 * Unity's log, and the on-screen failure display. The constructor resets the engine before each
 * test, and tests that change channels or log hooks undo the change in finally.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngineHost;
using Xunit;

namespace Precinct.Tests.Unity {
	public class DebugControllerTests {
		public DebugControllerTests() { Engine.Reset(); }

		[Fact]
		public void ChannelEnumsAreRegisteredAndLogsReachUnitysLog() {
			var controller = new GameObject("Debug").AddComponent<HardCoreDebugController>();
			Assert.Contains(typeof(global::HardCore.Unity.Channel), controller.ChannelEnums);
			Assert.Contains("Spawning", global::HardCore.Debug.Channels);

			var logged = new List<string>();
			// Records type and text of every Unity log message so the assertions can check both
			// order and level.
			Application.LogCallback callback = (text, stack, type) => logged.Add(type + " " + text);
			Application.logMessageReceived += callback;
			try {
				controller.AddUserChannel(global::HardCore.Unity.Channel.Spawning);
				global::HardCore.Debug.Log(global::HardCore.Unity.Channel.Spawning, "depot ready");
				controller.RemoveUserChannel(global::HardCore.Unity.Channel.Spawning);
				global::HardCore.Debug.Log(global::HardCore.Unity.Channel.Spawning, "not shown");
				global::HardCore.Debug.Error("broken");
			} finally {
				Application.logMessageReceived -= callback;
			}
			// The channel log sent after the channel was removed does not arrive; only the first
			// log and the error do.
			Assert.Equal(2, logged.Count);
			// The channel name appears upper-cased, followed by " :: " and then the message.
			Assert.EndsWith("SPAWNING :: depot ready", logged[0]);
			Assert.StartsWith("Log ", logged[0]);
			Assert.StartsWith("Error ", logged[1]);
			Assert.EndsWith("broken", logged[1]);
		}

		[Fact]
		public void FailureDisplayShowsAWarningAndOnceDestroyedTakesNoMore() {
			var display = new GameObject("Failures").AddComponent<HardCoreFailureDisplay>();
			global::HardCore.Debug.Warning("first");
			// The warning is drawn on the next frame, prefixed "Warning: ".
			Engine.Frame();
			Assert.Contains(Engine.Drawn, item => item.Text.StartsWith("Warning: ") && item.Text.EndsWith("first"));

			Object.Destroy(display.gameObject);
			Engine.Frame();
			// The private failures list is read by reflection to check that no warning is added
			// once the display is destroyed.
			var failures = (IList)typeof(HardCoreFailureDisplay).GetField("failures", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(display);
			int kept = failures.Count;
			global::HardCore.Debug.Warning("second");
			Assert.Equal(kept, failures.Count);
		}

		[Fact]
		public void AddingAnActiveUserChannelAgainThrows() {
			var controller = new GameObject("Debug").AddComponent<HardCoreDebugController>();
			controller.AddUserChannel("Gui");
			try {
				Assert.Throws<System.InvalidOperationException>(() => controller.AddUserChannel("Gui"));
			} finally {
				// Removes the channel even if the assertion fails, so it is not left active.
				controller.RemoveUserChannel("Gui");
			}
		}
	}
}
