using System;
using System.Collections.Generic;
using System.IO;
using GaldaTec;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using Precinct;

namespace Precinct.Tests.Rules {
	/// <summary>
	/// The render side of UnityOfflineClient for the tests: hands out queued commands and keeps what it is shown.
	/// </summary>
	public class RecordingRender : ClientRender {
		public Queue<string> Commands = new Queue<string>();
		public List<string> Shown = new List<string>();
		public string Team;
		public bool On;
		public GameState State;
		public void CompletelyNewState(GameState state) { State = state; }
		public void ShowEvent(string ev, GameState ultimateState) { Shown.Add(ev); State = ultimateState; }
		public void YourTeamIs(string team) { Team = team; }
		public void KeyboardInput(char input) { }
		public void GameOn() { On = true; }
		public string GetCommand() { return Commands.Count > 0 ? Commands.Dequeue() : null; }
		public void RenderFreshlyLoadedState(GameState state) { }
	}

	/// <summary>
	/// An offline game joined as Offline_Precinct joins it, on the shipped game data.
	/// </summary>
	public class OfflineGame {
		public const string Config = "3~Game #1~7~15~1~8~2~False~patrol_officer";
		public static readonly string GameData = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "GAMEDATA", "GAMEDATA.txt"));

		public RecordingRender Render = new RecordingRender();
		public UnityOfflineClient Client;

		public OfflineGame() {
			Client = new UnityOfflineClient(GameData, new Precinct_Init(), new Precinct_DoIt(), Render, new Precinct_EventProcessor(), new Precinct_MayI());
		}

		/// <summary>Sends one command as the player's frame would, and returns the events it brought.</summary>
		public List<string> Send(string command) {
			int before = Render.Shown.Count;
			Render.Commands.Enqueue(command);
			Client.Update();
			return Render.Shown.GetRange(before, Render.Shown.Count - before);
		}

		/// <summary>The parts of a state the rules change: phase, turn, players' streets and actions, punks per location.</summary>
		public static string Fingerprint(GameState state) {
			Row game = state.state["game"].First();
			var parts = new List<string> { game.Get<Text>("phase"), game.Get<Row>("currentPlayer").Get<Text>("playerID"), ((float)game.Get<Number>("activePunks")).ToString() };
			foreach(Row p in state.state["players"].Get()) {
				parts.Add((string)p.Get<Text>("playerID") + "@" + (string)p.Get<Row>("street").Get<Text>("name") + ":" + (string)p.Get<Text>("chosenAction"));
			}
			foreach(Row l in state.state["gameLocations"].Get()) {
				Number punks = l.Get<Number>("punks");
				parts.Add(punks == null ? "-" : ((float)punks).ToString());
			}
			return string.Join("|", parts);
		}

		/// <summary>The server's state as the client would get it in a full update, read by a custodian of its own.</summary>
		public string ServerFingerprint() {
			var client = new ClientGame(new Custodian(999), new Precinct_EventProcessor(), GameData);
			client.ReceiveFullPartialState(Client.GetSaveData());
			return Fingerprint(client.GetState());
		}

		public Row Game { get { return Client.GetCurrentState().state["game"].First(); } }
		public string Phase { get { return Game.Get<Text>("phase"); } }
	}
}
