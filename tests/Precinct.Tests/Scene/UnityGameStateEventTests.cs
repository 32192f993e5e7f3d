using System.Reflection;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using Precinct.Tests.Rules;
using UnityEngine;
using Xunit;

namespace Precinct.Tests.Scene {
	public class UnityGameStateEventTests {
		UnityGameState scene;
		ZoomCameraController zoom;
		LocationManager board;
		GameObject car1, car2;
		OfflineGame game = new OfflineGame();

		/// <summary>
		/// The UI root as in UnityGameStateTests, with the flow and a camera; a board with a Location for each
		/// street and intersection of the shipped data and the cars of player1 and player2; an offline game in
		/// its first move phase, which the scene shows.
		/// </summary>
		public UnityGameStateEventTests() {
			scene = UnityGameStateTests.BuildUi(out GameplayScreen screen);
			zoom = new GameObject("Camera").AddComponent<GameplayCameraController>().GetComponent<ZoomCameraController>();
			zoom.enabled = false; // its springs want the scene's two cameras

			game.Client.Init(OfflineGame.Config);
			foreach(string c in new[] { "CHOOSE_POLICE\\player1\\Horace Sears", "CHOOSE_POLICE\\player2\\Gloria Odell", "CHOOSE_POLICE\\player3\\Yvonne Pierce", "BEGIN_GAME" })
				game.Send(c);
			scene.YourTeamIs("ALL");

			board = new GameObject("Board").AddComponent<LocationManager>();
			int i = 0;
			foreach(string table in new[] { "streets", "intersection" })
				foreach(Row row in game.Render.State.staticData.data[table].Get()) {
					var location = new GameObject(row.Get<Text>("name"));
					location.AddComponent<Location>();
					location.transform.SetParent(board.transform, false);
					location.transform.position = new Vector3(i % 6 * 4, 0, i / 6 * 4);
					i++;
				}
			car1 = new GameObject("player1");
			car1.transform.SetParent(board.transform, false);
			car2 = new GameObject("player2");
			car2.transform.SetParent(board.transform, false);
			car2.transform.position = new Vector3(-5, 0, -5);
			ShowState(scene, game.Render.State);
		}

		static void Set(object target, string field, object value) {
			target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
		}

		/// <summary>The scene takes its own copy of the state as Create does; Create's screen part wants the whole scene.</summary>
		internal static void ShowState(UnityGameState scene, GameState state) {
			Set(scene, "currentState", typeof(UnityGameState).GetMethod("CopyOf", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { state }));
			Set(scene, "mostRecentState", state);
		}

		string SceneStreet(string vehicle) {
			return scene.FindVehicle(scene.CurrentState.state, vehicle);
		}

		[Fact]
		public void MoveEventDrivesTheCarToItsStreetWithTheCameraOnIt() {
			string start = SceneStreet("player1");
			scene.ProcessEvent("MOVE\\player1\\colfax2", game.Render.State);
			UnityEngineHost.Engine.Frame();
			Assert.Same(car1, zoom.Focus);
			Assert.Equal(start, SceneStreet("player1"));

			for(int n = 0; n < 3000 && SceneStreet("player1") != "colfax2"; n++) UnityEngineHost.Engine.Frame();
			Assert.Equal(board["colfax2"]["player1"].position, car1.transform.position);
			Assert.Null(zoom.Focus);
		}

		[Fact]
		public void EventBehindABlockingDriveWaitsUntilTheDriveHasEnded() {
			Vector3 before = car2.transform.position;
			scene.ProcessEvent("MOVE\\player1\\colfax2", game.Render.State);
			scene.ProcessEvent("TELEPORT\\player2\\colfax3", game.Render.State);
			int frames = 0;
			for(; frames < 3000 && SceneStreet("player1") != "colfax2"; frames++) {
				Assert.Equal(before, car2.transform.position);
				UnityEngineHost.Engine.Frame();
			}
			Assert.True(frames > 1);
			Assert.Equal(board["colfax3"]["player2"].position, car2.transform.position);
			Assert.Equal("colfax3", SceneStreet("player2"));
		}

		[Fact]
		public void DroppingTheCarOnAStreetSetsTheMoveTheRulesTake() {
			scene.ClickedOnVehicleIcon("player1");
			scene.MovementSelected("colfax2", true);
			Assert.Null(scene.GetCommand()); // only over the street's bucket
			scene.MovementSelected("colfax2", true);
			string command = scene.GetCommand();
			Assert.Equal("MOVE\\colfax2", command);
			Assert.Contains("MOVE\\player1\\colfax2", game.Send(command));
		}
	}
}
