using System.Collections.Generic;
using System.Reflection;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using Precinct.Tests.Rules;
using UnityEngine;
using Xunit;

namespace Precinct.Tests.Scene {
	public class UnityGameStateTests {
		GameplayScreen screen;
		UnityGameState scene;
		OfflineGame game = new OfflineGame();

		/// <summary>
		/// The UI root with its UnityGameState and a GameplayScreen whose handlers have no dialogs open,
		/// and the debug render that the screen's MayI comes from; an offline game with its police chosen,
		/// whose state the scene shows.
		/// </summary>
		public UnityGameStateTests() {
			scene = BuildUi(out screen);

			game.Client.Init(OfflineGame.Config);
			foreach(string c in new[] { "CHOOSE_POLICE\\player1\\Horace Sears", "CHOOSE_POLICE\\player2\\Gloria Odell", "CHOOSE_POLICE\\player3\\Yvonne Pierce" })
				game.Send(c);
			scene.YourTeamIs("ALL");
			UnityGameStateEventTests.ShowState(scene, game.Render.State);
		}

		/// <summary>The UI root with its UnityGameState, the flow, a GameplayScreen whose handlers have no dialogs open, and the debug render.</summary>
		internal static UnityGameState BuildUi(out GameplayScreen screen) {
			UnityEngineHost.Engine.Reset();
			var root = new GameObject("UI");
			var scene = root.AddComponent<UnityGameState>();
			var gameplay = new GameObject("Gameplay");
			gameplay.SetActive(false); // its OnEnable, and the flow's Awake, want the whole UI
			screen = gameplay.AddComponent<GameplayScreen>();
			Set(screen, "allPlayersWidget", gameplay.AddComponent<AllPlayersWidget>());
			Set(screen, "mainDialogHandler", gameplay.AddComponent<MainDialogHandler>());
			Set(screen, "modalDialogHandler", gameplay.AddComponent<ModalDialogHandler>());
			Set(screen, "airSupportDialogHandler", gameplay.AddComponent<AirSupportDialogHandler>());
			Set(screen, "choosePoliceScreen", gameplay.AddComponent<ChoosePoliceScreen>());
			var ui = root.AddComponent<UI>();
			Set(ui, "gameplayScreen", screen);
			Set(ui, "unityGameState", scene);
			Set(ui, "flowMan", gameplay.AddComponent<FlowMan>());
			new GameObject("Render").AddComponent<Precinct_UnityRender>().Init();
			return scene;
		}

		static void Set(object target, string field, object value) {
			target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
		}

		/// <summary>One frame of the offline client taking the scene's command, the events going back as Precinct_UnityRender passes them.</summary>
		List<string> Frame() {
			string command = scene.GetCommand();
			List<string> events = command != null ? game.Send(command) : new List<string>();
			foreach(string ev in events) scene.ProcessEvent(ev, game.Render.State);
			return events;
		}

		[Fact]
		public void CommandIsTakenOnceAndItsEventsAndStateReachTheScreen() {
			Assert.Equal(-1, screen.MyTeam);
			scene.SetCommand("BEGIN_GAME");
			Assert.Equal(new[] { "PHASE\\premoveSkills", "PHASE\\move" }, Frame());
			Assert.Empty(Frame());
			Assert.Same(game.Render.State, scene.MostRecentState);
			Assert.NotEqual(OfflineGame.Fingerprint(game.Render.State), OfflineGame.Fingerprint(scene.CurrentState));
			UnityEngineHost.Engine.Frame();
			Assert.Equal(OfflineGame.Fingerprint(game.Render.State), OfflineGame.Fingerprint(scene.CurrentState));
			Assert.True(screen.PleaseMayI("MOVE\\colfax2"));
			Assert.False(screen.PleaseMayI("DRAW_EXTRA_CARD"));
		}

		[Fact]
		public void PendingCommandIsSetOnceWhenItsTriggerArrives() {
			scene.SetCommand("BEGIN_GAME");
			scene.AddPendingCommand("MOVE", "DRAW_EXTRA_CARD");
			Frame();
			Assert.Null(scene.GetCommand());
			scene.SetCommand("MOVE\\colfax2");
			Assert.Contains("MOVE\\player1\\colfax2", Frame());
			Assert.NotEmpty(Frame());
			Assert.NotEqual("none", (string)game.Game.Get<Row>("currentPlayer").Get<Text>("chosenAction"));
			Assert.Null(scene.GetCommand());
		}

		[Fact]
		public void PickedPunkPlacementsMakeTheRerollPatternTheRulesTake() {
			scene.SetCommand("BEGIN_GAME");
			Frame();
			var placements = new Group<Number>();
			foreach(int hood in new[] { 4, 2, 4 }) placements.Add(hood);
			scene.CurrentState.state["game"].First()["recentPunkPlacement"] = placements;
			Assert.False(scene.IsDisplayingRerollPunksAtLocation(4));
			scene.ShowRerollablePunks();
			scene.FakeRemovePunk(4);
			Assert.True(scene.IsDisplayingRerollPunksAtLocation(4));
			scene.FakeRemovePunk(4);
			Assert.False(scene.IsDisplayingRerollPunksAtLocation(4));
			Assert.Equal("31", scene.GetPunksToReroll());
			scene.HideRerollablePunks();
			Assert.Equal(string.Empty, scene.GetPunksToReroll());
		}
	}
}
