/*
 * Checks HardCoreSpawner with its depot. After the first frame the depot holds an inactive clone
 * of SpawnTarget, with a HardCoreSpawnable added. An "Event" message naming a listened-for event
 * activates that clone at the spawner's position, and any other name leaves it inactive.
 */
using UnityEngine;
using UnityEngineHost;
using Xunit;

namespace Precinct.Tests.Unity {
	public class SpawningTests {
		public SpawningTests() { Engine.Reset(); }

		[Fact]
		public void DepotPreSpawnsAnInactiveCopyAndAnEventSpawnsItAtTheSpawner() {
			var target = new GameObject("Siren", typeof(AudioSource));
			var spawner = new GameObject("Spawner").AddComponent<HardCoreSpawner>();
			spawner.SpawnTarget = target;
			spawner.SpawnEvents.Add("Alarm");
			spawner.transform.position = new Vector3(3f, 4f, 0f);

			// The depot and its pre-spawned copy exist only after a frame has run.
			Engine.Frame();
			var depot = Object.FindObjectOfType<HardCoreSpawnDepot>();
			var copy = depot.transform.GetChild(0);
			Assert.Equal("Siren(Clone)", copy.name);
			Assert.False(copy.gameObject.activeSelf);
			Assert.NotNull(copy.GetComponent<HardCoreSpawnable>());

			spawner.BroadcastMessage("Event", "Alarm");
			Engine.Frame();
			Assert.True(copy.gameObject.activeSelf);
			Assert.Equal(new Vector3(3f, 4f, 0f), copy.position);
			// The clone's components come back enabled on spawn, not just its GameObject.
			Assert.True(copy.GetComponent<AudioSource>().enabled);
		}

		[Fact]
		public void AnEventTheSpawnerDoesNotListenToSpawnsNothing() {
			var spawner = new GameObject("Spawner").AddComponent<HardCoreSpawner>();
			spawner.SpawnTarget = new GameObject("Siren");
			spawner.SpawnEvents.Add("Alarm");
			Engine.Frame();
			spawner.BroadcastMessage("Event", "Fire");
			Engine.Frame();
			// Child 0 is the pre-spawned clone, still inactive because "Fire" isn't in
			// SpawnEvents.
			Assert.False(HardCoreSpawnDepot.Instance.transform.GetChild(0).gameObject.activeSelf);
		}
	}
}
