/*
 * Two players share one online game served by a Server.Host on two free loopback ports. The first
 * plays through the Player's scene, the second (bob) through his own UnityOnlineClient whose
 * render is the Bob class. Until runs scene frames and bob's client updates in one loop, since
 * each side only moves its messages when updated. BothEnter is the common start: it registers both
 * accounts directly in the host's registry, creates the game on screens and has bob accept it by
 * license plate and connect. The tests then follow boards, events, chat and a restart of the host
 * on the same settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using GaldaTec.RulesEngine;
using Server;
using UnityEngine;
using UnityEngineHost;
using Xunit;

namespace Precinct.Tests.Online {
	using Scene = PrecinctPlayer.Scene;

	/// <summary>
	/// Two players of an online game through the room server, started here on free loopback ports: ann in the
	/// Player's scene (signing in, creating the game and playing through FlowMan, Online_Precinct and the debug
	/// board), bob through a UnityOnlineClient of his own, as the scene can hold only one player.
	/// </summary>
	public class OnlinePlayTests : IDisposable {
		readonly string dataFile = Path.GetTempFileName(), prefs = Path.GetTempFileName();
		readonly StringWriter log = new StringWriter();
		/// <summary>
		/// One Settings object for the whole test, so a restarted host gets the same ports and data
		/// file and finds the game again.
		/// </summary>
		readonly Settings settings = new Settings { Port = TestServer.FreePort(), RoomPort = TestServer.FreePort() };
		readonly string[] variables = { "PARSE_SERVER_URL", "VERSION_SERVER_URL", "PHOTON_SERVER" };
		/// <summary>
		/// Filled in the constructor in the order of variables, and restored by index in Dispose.
		/// </summary>
		readonly string[] saved;
		Host host;
		string code;
		User bob;
		/// <summary>
		/// bob's client; null until BobEnters and again while he is offline, so Until skips it.
		/// </summary>
		UnityOnlineClient b;
		readonly Bob bobSees = new Bob();

		/// <summary>Bob's render: what reaches him, and the request he makes next.</summary>
		class Bob : ClientRender {
			/// <summary>
			/// Request is the next command to send; GetCommand hands it out once and clears it, so
			/// each request goes out a single time.
			/// </summary>
			public string Team, Request;
			public bool On;
			public GameState State;
			public int Answers;
			public readonly List<string> Events = new List<string>();
			public void CompletelyNewState(GameState state) { State = state; }
			/// <summary>
			/// An "empty" event is counted as the server's answer to one of bob's requests; BobAsks
			/// waits on that count, while every other event is kept in order in Events.
			/// </summary>
			public void ShowEvent(string ev, GameState state) { State = state; if(ev == "empty") Answers++; else Events.Add(ev); }
			public void YourTeamIs(string team) { Team = team; }
			public void KeyboardInput(char input) { }
			public void GameOn() { On = true; }
			public string GetCommand() { string r = Request; Request = null; return r; }
			public void RenderFreshlyLoadedState(GameState state) { }
		}

		public OnlinePlayTests() {
			saved = variables.Select(Environment.GetEnvironmentVariable).ToArray();
			Environment.SetEnvironmentVariable("PARSE_SERVER_URL", "http://127.0.0.1:" + settings.Port + "/");
			Environment.SetEnvironmentVariable("VERSION_SERVER_URL", "http://127.0.0.1:" + settings.Port + "/");
			Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:" + settings.RoomPort);
			File.Delete(dataFile);
			settings.DataFile = dataFile;
			host = new Host(settings);
			Engine.Reset();
			Engine.PlayerPrefsPath = prefs;
			Engine.Log = log;
			// Marking PlayerPrefsFileSystem dirty makes it read the test's prefs file afresh, as a
			// new process would.
			typeof(PlayerPrefsFileSystem).GetField("isDirty", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
			Scene.Build();
			Scene.Settle();
		}

		public void Dispose() {
			if(b != null) b.Quit();
			Engine.Reset();
			Engine.PlayerPrefsPath = null;
			Engine.Log = Console.Out;
			host.Dispose();
			for(int i = 0; i < variables.Length; i++) Environment.SetEnvironmentVariable(variables[i], saved[i]);
			File.Delete(dataFile);
			File.Delete(prefs);
		}

		/// <summary>Runs frames of the scene (unless not asked to) and bob's client until the condition holds.</summary>
		void Until(Func<bool> condition, bool scene = true) {
			// Up to 3000 rounds of 2 ms sleeps; with scene false only bob's client advances while
			// the scene runs no frames.
			for(int i = 0; i < 3000 && !condition(); i++, Thread.Sleep(2)) {
				if(scene) Engine.Frame();
				if(b != null) b.Update();
			}
			Assert.True(condition());
		}

		static void Do(params string[] lines) { foreach(string line in lines) { Assert.Null(Scene.Do(line)); Scene.Settle(); } }

		static string Part(string name) { return Scene.View().FirstOrDefault(p => p.Key == name).Value ?? ""; }

		static void Click(string label) {
			// Buttons are clicked by typing their number; the first button whose text matches the
			// pattern is used, so tests anchor with ^ and $ where labels share a prefix.
			Do(Engine.Drawn.First(d => d.Number > 0 && Regex.IsMatch(d.Text, label)).Number.ToString());
		}

		/// <summary>Bob's client enters the game: connect, then join the room once online.</summary>
		void BobEnters() {
			string data = Resources.Load<TextAsset>("GAMEDATA/GAMEDATA").text;
			bobSees.On = false;
			b = new UnityOnlineClient(data, bobSees, new Precinct_EventProcessor(), new Precinct_MayI(), GaldaTec.OnlineClientInterface.Connection.Type.Cloud, "", "", "", bob.Id, null);
			// JoinOnlineGame runs only once the connection is up, passing on whether a full state
			// is needed; the failure callback does nothing, so a failed connect shows only as an
			// Until timeout.
			b.ConnectToPhoton(needFullState => b.JoinOnlineGame(code, needFullState), () => { }, true);
		}

		/// <summary>A request of bob's; done when the server has answered it.</summary>
		void BobAsks(string request, bool scene = true) {
			// The count is taken before the request is set, so only an answer that arrives
			// afterwards ends the wait.
			int answers = bobSees.Answers;
			bobSees.Request = request;
			Until(() => bobSees.Answers > answers, scene);
		}

		/// <summary>Ann signs in and creates a two-player game on the Player's screens; bob accepts it; both enter.</summary>
		void BothEnter() {
			host.Registry.SignUp("ann@example.com", "pw", "ann@example.com", "Ann");
			// Only bob's user is kept, for his id and for accepting the invite.
			bob = host.Registry.SignUp("bob@example.com", "pw", "bob@example.com", "Bob");
			Do("FlowMan.ClickedOnlineGame", "type emailInput ann@example.com", "type passwordInput pw", "FlowMan.SignIn");
			Do("FlowMan.ClickedCreateOnlineGame", "click players_2", "FlowMan.CreateGame");
			// Waits for the police picker with no popup before reading the license plate.
			Until(() => Part("board") == "CHOOSE YOUR COP!" && Part("popup") == "");
			// The plate read here is the code bob joins by and that later tests look for.
			code = UI.Instance.FlowMan.GetLicensePlate();
			host.Registry.AcceptInvite(bob, code);
			BobEnters();
			Until(() => bobSees.On);
		}

		[Fact]
		public void BothPlayersOfACreatedGameEnterItAndSeeTheBoard() {
			BothEnter();
			Assert.Equal("Screen_Gameplay", Part("screen"));
			Assert.Contains("[2] Player 1 select Gloria Odell", Part("buttons"));
			// The scene's log must show, in this order, the team, the full state and the game
			// start.
			Assert.Matches("YourTeamIs:1(.|\n)*CompletelyNewState(.|\n)*GameOn", log.ToString());
			Assert.Equal("2", bobSees.Team);
			Assert.Equal("choosePolice", (string)bobSees.State.state["game"].First().Get<global::HardCore.Blackboard.Text>("phase"));
			Until(() => log.ToString().Contains("ShowEvent:SERVER_SET_USER_INFO\\2\\2\\Bob"));
		}

		[Fact]
		public void PoliceAreChosenTheGameBegunAndTurnsReachTheOtherPlayerButARefusedRequestChangesNothing() {
			BothEnter();
			Click("Player 1 select Horace Sears");
			Until(() => bobSees.Events.Contains("SET_POLICE\\player1\\Horace Sears") && Part("board").Contains("player1 has chosen Horace Sears"));
			string events = Part("events");
			// Horace Sears is already player1's, so this request is refused: bob gets his answer
			// but no player2 event, and the scene's event list stays the same.
			BobAsks("CHOOSE_POLICE\\player2\\Horace Sears");
			Assert.DoesNotContain(bobSees.Events, e => e.Contains("player2"));
			Assert.Equal(events, Part("events"));
			BobAsks("CHOOSE_POLICE\\player2\\Gloria Odell");
			Until(() => Part("board").Contains("player2 has chosen Gloria Odell"));
			Click("Start the game!");
			Until(() => bobSees.Events.Contains("PHASE\\move") && Part("board").Contains("Phase: move"));
			// Takes the street from the first "Move to" button offered, so the test doesn't depend
			// on how the city was laid out.
			string move = Regex.Match(Part("buttons"), @"Move to (\w+)").Groups[1].Value;
			Click("^Move to " + move + "$");
			Until(() => bobSees.Events.Contains("MOVE\\player1\\" + move));
		}

		[Fact]
		public void ChatGoesBetweenThePlayers() {
			BothEnter();
			Click("^Chat$");
			Until(() => bobSees.Events.Any(e => e.StartsWith("CHAT\\player1\\")));
			BobAsks("CHAT\\hello ann");
			Until(() => Part("events").EndsWith(")CHAT\\player2\\hello ann"));
		}

		[Fact]
		public void OneExitsAndResumesFromMyGamesAndADroppedConnectionReconnectsAndCatchesUp() {
			BothEnter();
			Do("FlowMan.ExitGame");
			Assert.Equal("Screen_MainMenu", Part("screen"));
			// Exiting keeps the game's code, followed by a tilde, in the prefs file.
			Assert.Contains(code + "~", File.ReadAllText(prefs));
			// bob chats while the other player is on the menu; resuming from the game list must
			// bring that chat in.
			BobAsks("CHAT\\while you were out");
			Do("FlowMan.ClickedOnlineGame");
			Until(() => Part("OnlineGameButton").StartsWith("title=\"Game #1\""));
			Do("OnlineGameButton.Clicked");
			Until(() => Part("events").Contains(")CHAT\\player2\\while you were out") && Part("popup") == "");

			// The server goes down: ann waits on the disconnected popup; bob is back first and chooses his cop.
			b.Quit();
			// Cleared so Until stops updating the quit client and Dispose doesn't quit it again.
			b = null;
			host.Dispose();
			Until(() => Part("popup") == "Popup_Disconnected");
			// The new host has the same settings, so it reads the same data file and the game with
			// this code.
			host = new Host(settings);
			BobEnters();
			// Scene frames stay off here so bob reconnects and chooses before the scene catches
			// up.
			Until(() => bobSees.On, scene: false);
			BobAsks("CHOOSE_POLICE\\player2\\Gloria Odell", scene: false);
			Until(() => Part("board").Contains("player2 has chosen Gloria Odell") && Part("popup") == "");
		}
	}
}
