/*
 * Drives the Player's online screens line by line, as a user would, against a Host on free
 * loopback ports, and checks both what the scene shows and what the Host's registry holds. The
 * constructor starts a Host, points the three server settings at it and builds the scene; Dispose
 * tears this down and puts the settings back as they were. Tests either prepare accounts and games
 * directly through the registry or create them through the screens. They read the outcome through
 * Part, which looks up one named entry of the scene's view. Quitting, resetting the engine and
 * calling Run again imitates a new launch that keeps the same PlayerPrefs file.
 */
using System;
using System.IO;
using System.Linq;
using Server;
using UnityEngineHost;
using Xunit;

namespace Precinct.Tests.Online {
	using Scene = PrecinctPlayer.Scene;

	/// <summary>
	/// The online jobs as the Player's scene runs them (FlowMan, ParseInterface, MyGamesList), against the server
	/// stand-in on free loopback ports; PlayerPrefs in a file of the test's own.
	/// </summary>
	public class AccountTests : IDisposable {
		/// <summary>
		/// The environment settings this class changes; before holds their earlier values, captured
		/// when the instance is built, so Dispose can restore them, clearing any that were unset.
		/// </summary>
		static readonly string[] settings = { "PARSE_SERVER_URL", "VERSION_SERVER_URL", "PHOTON_SERVER" };
		readonly string[] before = settings.Select(Environment.GetEnvironmentVariable).ToArray();
		/// <summary>
		/// The data file is deleted in the constructor so the Host starts empty; the prefs file is
		/// kept and handed to the engine for PlayerPrefs.
		/// </summary>
		readonly string prefs = Path.GetTempFileName(), data = Path.GetTempFileName();
		Host host;

		public AccountTests() {
			File.Delete(data);
			// The Host and settings come before the scene is built so the scene is created with
			// this Host's addresses.
			Serve(1);
			Engine.Reset();
			Engine.PlayerPrefsPath = prefs;
			// Engine log output goes to a throwaway writer during the test; Dispose points it back
			// at the console.
			Engine.Log = new StringWriter();
			Run();
		}

		public void Dispose() {
			Engine.Quit();
			Engine.Reset();
			Engine.PlayerPrefsPath = null;
			Engine.Log = Console.Out;
			host.Dispose();
			for(int i = 0; i < settings.Length; ++i) Environment.SetEnvironmentVariable(settings[i], before[i]);
			File.Delete(prefs);
			File.Delete(data);
		}

		/// <summary>
		/// Replaces any running Host with one on two new free ports, for web requests and for
		/// rooms, on the same data file. onlineVersion sets the version the Host reports, and
		/// Serve(2) leads the client to ask for an update.
		/// </summary>
		void Serve(int onlineVersion) {
			host?.Dispose();
			int port = TestServer.FreePort(), roomPort = TestServer.FreePort();
			host = new Host(new Settings { Port = port, RoomPort = roomPort, DataFile = data, OnlineVersion = onlineVersion });
			Environment.SetEnvironmentVariable("PARSE_SERVER_URL", "http://127.0.0.1:" + port + "/");
			Environment.SetEnvironmentVariable("VERSION_SERVER_URL", "http://127.0.0.1:" + port + "/");
			Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:" + roomPort);
		}

		/// <summary>A run of the Player: the scene built anew.</summary>
		static void Run() {
			Scene.Build();
			Scene.Settle();
		}

		/// <summary>
		/// Each line must be accepted, meaning Scene.Do returns null, and the scene settles after
		/// each one so the next line sees its effects.
		/// </summary>
		static void Do(params string[] lines) {
			foreach(string line in lines) {
				Assert.Null(Scene.Do(line));
				Scene.Settle();
			}
		}

		/// <summary>
		/// Gives the text of the named view entry, or "" when the scene shows no such part.
		/// </summary>
		static string Part(string name) { return Scene.View().FirstOrDefault(p => p.Key == name).Value ?? ""; }

		/// <summary>
		/// Registers an account in the registry directly, bypassing the screens, with password "pw"
		/// to match SignIn's default.
		/// </summary>
		User Account(string email) { return host.Registry.SignUp(email, "pw", email, email.Split('@')[0]); }

		static void SignIn(string email, string password = "pw") {
			Do("FlowMan.ClickedOnlineGame", "type emailInput " + email, "type passwordInput " + password, "FlowMan.SignIn");
		}

		[Fact]
		public void OnlineModePassesTheVersionCheckAndANewerServerVersionIsRefused() {
			// With the Host at version 1 the check passes, so the sign-in screen shows and no
			// popup does.
			Do("FlowMan.ClickedOnlineGame");
			Assert.Equal("Screen_SignIn", Part("screen"));
			Assert.Equal("", Part("popup"));

			Serve(2);
			Do("FlowMan.ClickedOnlineGame");
			Assert.Equal("Popup_OnlineVersionUpdateNeeded", Part("popup"));
		}

		[Fact]
		public void AnAccountIsCreatedSignedOutAndKeptSignedInForTheNextRun() {
			SignIn("ann@example.com");
			// An email with no account leads to the create-account popup, not an error.
			Assert.Equal("Popup_CreateAccount", Part("popup"));
			Do("FlowMan.Button_CreateNewAccount");
			// The new-account form is prefilled with the email's local part as user name.
			Assert.Contains("userNameField=\"ann\"", Part("AccountDetails"));
			Do("type passwordField pw", "click createButton");
			Assert.Equal("Screen_ChooseOnlineGame", Part("screen"));
			Assert.Equal("ann", host.Registry.LogIn("ann@example.com", "pw").DisplayName);

			Do("FlowMan.SignOut", "FlowMan.ForgotPassword");
			Assert.Equal("Screen_SignIn", Part("screen"));
			Assert.Equal("Popup_LostPassword", Part("popup"));
			// After the lost-password popup, a wrong password leads back to the create-account
			// popup as well.
			Do("FlowMan.Button_OKForgotPassword", "type passwordInput wrong", "FlowMan.SignIn");
			Assert.Equal("Popup_CreateAccount", Part("popup"));
			// Keep-me-signed-in is switched on here, which makes the next launch go straight to
			// the game list.
			Do("FlowMan.Button_CancelSignIn", "type passwordInput pw", "click KeepMeSignedInToggle", "FlowMan.SignIn");
			Assert.Equal("Screen_ChooseOnlineGame", Part("screen"));

			// Quit, reset and Run imitate a fresh launch that keeps the same prefs file.
			Do("quit");
			Engine.Reset();
			Run();
			Do("FlowMan.ClickedOnlineGame");
			Assert.Equal("Screen_ChooseOnlineGame", Part("screen"));

			// Signed out, the next run asks again.
			Do("FlowMan.SignOut", "quit");
			Engine.Reset();
			Run();
			Do("FlowMan.ClickedOnlineGame");
			Assert.Equal("Screen_SignIn", Part("screen"));
		}

		[Fact]
		public void ABadOrTakenEmailCreatesNoAccountAndShowsItsPopup() {
			Account("ann@example.com");
			// "ann" has no '@', so the account creation that follows is refused as a bad email.
			SignIn("ann", "secret");
			Do("FlowMan.Button_CancelSignIn", "FlowMan.Button_CreateNewAccount", "type passwordField secret", "click createButton");
			Assert.Equal("Popup_CouldNotCreateBadEmail", Part("popup"));
			// This email is already registered, so it gives the in-use popup.
			Do("FlowMan.Button_CancelSignIn", "type emailInput ann@example.com", "FlowMan.Button_CreateNewAccount", "type passwordField secret", "click createButton");
			Assert.Equal("Popup_CouldNotCreateInUse", Part("popup"));
			// An answer that is no Parse error (the back end doesn't serve the name localhost) counts as taken too.
			Environment.SetEnvironmentVariable("PARSE_SERVER_URL", Environment.GetEnvironmentVariable("PARSE_SERVER_URL").Replace("127.0.0.1", "localhost"));
			Do("FlowMan.Button_CancelSignIn", "type emailInput cy@example.com", "FlowMan.Button_CreateNewAccount", "type passwordField secret", "click createButton");
			Assert.Equal("Popup_CouldNotCreateInUse", Part("popup"));
		}

		[Fact]
		public void ACreatedOnlineGameShowsItsInviteCode() {
			User ann = Account("ann@example.com");
			SignIn("ann@example.com");
			// Asks for a two-player game; the screen then shows the code the registry gave it.
			Do("FlowMan.ClickedCreateOnlineGame", "click players_2", "FlowMan.CreateGame");
			Assert.Equal("Screen_Gameplay", Part("screen"));
			Game game = Assert.Single(host.Registry.GamesOf(ann));
			Assert.Equal("displayText=\"" + game.Code + "\"", Part("InviteCodeDisplay"));
		}

		[Fact]
		public void ASecondAccountAcceptsTheInviteCode() {
			string code = host.Registry.CreateGame(Account("ann@example.com"), "2~Night shift~7~15~1~8~2~False~rookie", 2).Code;
			User bob = Account("bob@example.com");
			SignIn("bob@example.com");
			// The code is typed in lower case and is still accepted; the display shows it in its
			// stored case.
			Do("FEScreenMan.SetScreen Screen_Invitation", "type invite " + code.ToLower(), "FlowMan.JoinGame");
			Assert.Equal("Screen_Gameplay", Part("screen"));
			Assert.Equal("displayText=\"" + code + "\"", Part("InviteCodeDisplay"));
			Assert.Equal(bob.Id, host.Registry.Find(code).Seats[1]);
		}

		[Fact]
		public void AnUnknownCodeAndAFullGameAreRefusedWithTheirPopups() {
			// A two-seat game filled by Ann and Bob, so Cy can only be refused.
			Game game = host.Registry.CreateGame(Account("ann@example.com"), "2~Night shift~7~15~1~8~2~False~rookie", 2);
			host.Registry.AcceptInvite(Account("bob@example.com"), game.Code);
			Account("cy@example.com");
			SignIn("cy@example.com");
			Do("FEScreenMan.SetScreen Screen_Invitation", "type invite NOSUCH", "FlowMan.JoinGame");
			Assert.Equal("Popup_AcceptInviteFail", Part("popup"));
			Do("FlowMan.Button_CancelCreateGame", "type invite " + game.Code, "FlowMan.JoinGame");
			Assert.Equal("Popup_AcceptInviteFull", Part("popup"));
		}

		[Fact]
		public void MyGamesListsBothPlayersGameWithItsStatusAndHidingTakesItOff() {
			Game game = host.Registry.CreateGame(Account("ann@example.com"), "2~Night shift~7~15~1~8~2~False~rookie", 2);
			host.Registry.AcceptInvite(Account("bob@example.com"), game.Code);
			host.Registry.SetStatus(game, "0~Day 1 - Choosing Police");
			// The part of the status after '~' is shown wrapped in a size tag.
			string entry = "title=\"Night shift\" status=\"<size=40>Day 1 - Choosing Police</size>\"";
			SignIn("ann@example.com");
			Assert.Equal(entry, Part("OnlineGameButton"));

			Do("FlowMan.SignOut");
			SignIn("bob@example.com");
			Assert.Equal(entry, Part("OnlineGameButton"));
			// Bob hides the game; signing in again shows it stays hidden for him.
			Do("OnlineGameButton.DeleteClicked", "FlowMan.ConfirmDelete");
			Assert.Equal("", Part("OnlineGameButton"));
			Do("FlowMan.SignOut");
			SignIn("bob@example.com");
			Assert.Equal("", Part("OnlineGameButton"));
		}
	}
}
