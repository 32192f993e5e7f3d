/*
 * Registers a flags enum as log channels and checks that a Debug log stream receives a message
 * only when its channel is active.
 */
using System.Collections.Generic;
using Xunit;

namespace Precinct.Tests.HardCore {
	public class DebugTests {
		[System.Flags] [global::HardCore.Channels] public enum TestChannel { Alpha = 1, Beta = 2 }

		[Fact]
		public void ActiveChannelReachesLogStreamInactiveDoesNot() {
			var lines = new List<string>();
			global::HardCore.Debug.OutputStream stream = s => lines.Add(s);
			global::HardCore.Debug.AddChannelEnum(typeof(TestChannel).Assembly, typeof(TestChannel).FullName);
			global::HardCore.Debug.ActivateFilter(TestChannel.Alpha);
			global::HardCore.Debug.DeactivateFilter(TestChannel.Beta);
			global::HardCore.Debug.AddLogStream(stream);
			try {
				global::HardCore.Debug.Log(TestChannel.Alpha, "on");
				global::HardCore.Debug.Log(TestChannel.Beta, "off");
				// This is written because Alpha is active, even though Beta is not. Beta alone
				// above writes nothing, so only two lines arrive.
				global::HardCore.Debug.Log(TestChannel.Alpha | TestChannel.Beta, "both");
			} finally {
				// Debug is global, so the stream is removed even if a log call throws, which keeps
				// later tests from writing into lines.
				global::HardCore.Debug.RemoveLogStream(stream);
			}
			Assert.Equal(2, lines.Count);
			Assert.EndsWith("ALPHA :: on", lines[0]);
			Assert.EndsWith("ALPHA :: both", lines[1]);
		}
	}
}
