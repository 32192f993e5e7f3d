/*
 * Checks that, with no saved asset, HardCoreProjectSettings.Instance creates one default
 * HardCoreSpawnProjectSettings. The generic and Type overloads return that same object, so edits
 * show in later lookups, and a non-settings type is rejected.
 */
using UnityEngineHost;
using HardCore.Unity.Spawning;
using Xunit;

namespace Precinct.Tests.Unity {
	public class ProjectSettingsTests {
		public ProjectSettingsTests() { Engine.Reset(); }

		[Fact]
		public void WithoutASavedAssetInstanceIsOneDefaultCopy() {
			var settings = HardCoreProjectSettings.Instance<HardCoreSpawnProjectSettings>();
			Assert.Equal(SpawnProjectCondition.PreSpawned, settings.Condition);
			Assert.Same(settings, HardCoreProjectSettings.Instance(typeof(HardCoreSpawnProjectSettings)));
			settings.Condition = SpawnProjectCondition.OnDemand;
			Assert.Equal(SpawnProjectCondition.OnDemand, HardCoreProjectSettings.Instance<HardCoreSpawnProjectSettings>().Condition);
		}

		[Fact]
		public void AnUnrelatedTypeIsRejected() {
			Assert.Throws<System.ArgumentException>(() => HardCoreProjectSettings.Instance(typeof(string)));
		}
	}
}
