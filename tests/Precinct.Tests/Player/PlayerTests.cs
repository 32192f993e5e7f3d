using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngineHost;
using Xunit;

namespace Precinct.Tests.Player {
	using Scene = PrecinctPlayer.Scene;

	/// <summary>
	/// The jobs as a user plays them in the Player: the scene it builds, its console lines and frames,
	/// PlayerPrefs in a file of the test's own.
	/// </summary>
	public class PlayerTests : IDisposable {
		readonly string prefs = Path.GetTempFileName();
		readonly StringWriter log = new StringWriter();

		public PlayerTests() {
			Engine.Reset();
			Engine.PlayerPrefsPath = prefs;
			Engine.Log = log;
			Start();
		}

		public void Dispose() {
			Engine.Reset();
			Engine.PlayerPrefsPath = null;
			Engine.Log = Console.Out;
			File.Delete(prefs);
		}

		/// <summary>A new run of the Player; as in a new process, PlayerPrefsFileSystem reads the saved files again.</summary>
		static void Start() {
			typeof(PlayerPrefsFileSystem).GetField("isDirty", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
			Scene.Build();
			Scene.Settle();
		}

		/// <summary>Runs console lines as the Player does, each followed by frames; answers the last line's answer.</summary>
		static string Do(params string[] lines) {
			string answer = null;
			foreach(string line in lines) {
				answer = Scene.Do(line);
				Scene.Settle();
			}
			return answer;
		}

		static string Part(string name) { return Scene.View().FirstOrDefault(p => p.Key == name).Value ?? ""; }

		static GuiItem Button(string label) { return Engine.Drawn.FirstOrDefault(d => d.Number > 0 && Regex.IsMatch(d.Text, label)); }

		static void Click(string label) { Assert.Null(Do(Button(label).Number.ToString())); }

		static void NewGame() {
			Do("FlowMan.ClickedPNPGame", "FlowMan.CreateGame");
			Click("Player 1 select Horace Sears");
			Click("Player 2 select Gloria Odell");
			Click("Player 3 select Yvonne Pierce");
			Click("Start the game!");
		}

		[Fact]
		public void NewOfflineGameFromTheCreateGameScreenShowsChoosePolice() {
			Assert.Equal("Screen_MainMenu", Part("screen"));
			Do("FlowMan.ClickedPNPGame");
			Assert.Equal("Screen_CreateGame", Part("screen"));
			Do("click players_2", "click difficulty_sergeant");
			Assert.Contains("difficultyButtons=\"difficulty_sergeant\"", Part("CreateGameValues"));
			Assert.Equal("= 2~Game #1~8~13~2~2~2~True~sergeant", Do("CreateGameValues.GetConfigString"));
			Do("FlowMan.CreateGame");
			Assert.Equal("Screen_Gameplay", Part("screen"));
			Assert.Equal("", Part("popup"));
			Assert.Equal("CHOOSE YOUR COP!", Part("board"));
			Assert.EndsWith("CHOOSE_POLICE", Part("events"));
			Assert.NotNull(Button("^Player 2 select Gloria Odell$"));
			Assert.Null(Button("^Player 3"));
		}

		[Fact]
		public void PoliceAreChosenAndTurnsArePlayedOnTheBoard() {
			NewGame();
			Assert.Contains("Phase: move", Part("board"));
			// The dice lay out the city: each turn moves to a hood with punks and takes the action offered,
			// a police card is played when the hand has one that may be, choices take their first option.
			bool played = false;
			for(int i = 0; i < 300 && !(played && Regex.IsMatch(Part("events"), "BUST_(SUCCESS|FAILURE)|EMERGENCY_(SUCCESS|FAIL)|DID_INVESTIGATE") && Part("events").Contains("ACTION_ENDED")); ++i) {
				string street = Regex.Match(Part("board"), @"Punks @ \d Hood \(via (\w+)\)").Groups[1].Value;
				var card = played ? null : Button("^Play card");
				var button = card ?? Button("^(Bust those PUNKS|Handle that EMERGENCY|INVESTIGATE!!!|Do it!|Do It!)")
					?? Button("^(Bust Punks in Bad Hood|Handle Emergency|Investigate )") ?? Button("^Move to " + street + "$")
					?? Button("(?i)^End (Movement|Action) Phase") ?? Button("^(?!Chat|Cancel)") ?? Button("^Cancel");
				string before = Part("events");
				Click("^" + Regex.Escape(button.Text) + "$");
				Assert.NotEqual(before, Part("events"));
				played |= card != null;
			}
			Assert.True(played);
			Assert.Contains("ACTION_ENDED", Part("events"));
			Assert.Matches("BUST_(SUCCESS|FAILURE)|EMERGENCY_(SUCCESS|FAIL)|DID_INVESTIGATE", Part("events"));
		}

		[Fact]
		public void ChatFromTheBoardIsShownToAll() {
			NewGame();
			Click("^Chat$");
			string chat = Regex.Match(Part("events"), @"CHAT\\player-1\\([A-Z]+)$").Groups[1].Value;
			Assert.NotEmpty(chat);
			Assert.Contains("Chat: player-1: " + chat, Part("board"));
		}

		[Fact]
		public void QuitSavesAndTheNextRunListsLoadsAndContinuesTheGame() {
			NewGame();
			string board = Part("board");
			Assert.Null(Do("quit"));
			Assert.True(Engine.HasQuit);

			Engine.Reset();
			Start();
			Do("FlowMan.ClickedPNPGame");
			Assert.Equal("Screen_ChoosePNPGame", Part("screen"));
			Assert.Equal("Title=\"Game #1\" Status=\"Patrol Officer - 3 Players - 14 days left - Horace Sears's turn\"", Part("OfflineGameButton"));
			Do("OfflineGameButton.LoadClicked");
			Assert.Equal("Screen_Gameplay", Part("screen"));
			Assert.Equal(board, Part("board"));
			Click("^End movement phase");
			Assert.Contains("Phase: action", Part("board"));
		}

		[Fact]
		public void MistakesAreRefusedAndTheGameGoesOn() {
			Do("FlowMan.ClickedPNPGame");
			// With 3 players the screen locks the support vehicle toggles.
			Assert.Null(Do("click supportVehicles_True"));
			Assert.Contains("supportVehiclesButtons=\"\"", Part("CreateGameValues"));
			Do("FlowMan.CreateGame");
			string events = Part("events");
			Assert.Equal("no button 99", Do("99"));
			Assert.Equal("FlowMan has no public method Fly taking 0 argument(s)", Do("FlowMan.Fly"));
			Assert.Equal(events, Part("events"));
			Click("Player 1 select Horace Sears");
			Assert.Contains("player1 has chosen Horace Sears", Part("board"));
		}

		[Fact]
		public void QuitFromTheMenuSavesNoGameAndFailsNowhere() {
			Assert.Null(Do("quit"));
			Assert.True(Engine.HasQuit);
			Assert.DoesNotContain("Exception", log.ToString());
			Assert.DoesNotContain("FILE_", File.ReadAllText(prefs));
		}
	}
}
