/*
 * Points the version check at a free loopback port where nothing listens, starts it and polls
 * while it is InProgress. The check must end Failed with no version. The finally block clears the
 * variable and resets the engine, so other tests don't inherit either.
 */
using System;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Precinct.Tests.Online {
	public class VersionCheckTests {
		[Fact]
		public void WithNoServerTheVersionCheckFailsWithoutAVersion() {
			Environment.SetEnvironmentVariable("VERSION_SERVER_URL", "http://127.0.0.1:" + TestServer.FreePort() + "/");
			try {
				var checker = new GameObject("Version").AddComponent<HardCoreVersionChecker>();
				checker.FindVersion();
				// At most 500 polls of 10 ms, about 5 s, before the status is judged.
				for (int i = 0; i < 500 && checker.Status == HardCoreVersionChecker.CheckStatus.InProgress; ++i) Thread.Sleep(10);
				Assert.Equal(HardCoreVersionChecker.CheckStatus.Failed, checker.Status);
				Assert.Null(checker.Version);
			} finally {
				Environment.SetEnvironmentVariable("VERSION_SERVER_URL", null);
				UnityEngineHost.Engine.Reset();
			}
		}
	}
}
