/*
 * Runs the Player's scene in-process against a Server.Host on a free loopback port. Environment
 * variables point the Parse and version URLs at that host and set the Facebook user the SDK signs
 * in as. The constructor saves those variables, starts the host with no data file, sends
 * PlayerPrefs and the log to the test's own file and writer, and starts a run; Dispose undoes each
 * step. Tests drive the scene with console lines (Do), let frames run until a screen shows (Until,
 * Screen), and call ParseInterface directly for games.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Facebook.Unity;
using Parse;
using UnityEngineHost;
using Xunit;

namespace Precinct.Tests.Online {
	using Scene = PrecinctPlayer.Scene;

	/// <summary>
	/// Facebook sign-in as a user does it in the Player's scene, against the server started on a free loopback
	/// port; the Facebook user is Ann Example (FACEBOOK_USER_ID / FACEBOOK_USER_NAME).
	/// </summary>
	public class FacebookTests : IDisposable {
		static readonly string[] settings = { "PARSE_SERVER_URL", "VERSION_SERVER_URL", "FACEBOOK_USER_ID", "FACEBOOK_USER_NAME" };
		/// <summary>
		/// Captured before the constructor changes anything, so Dispose can put back each value,
		/// null included for one that was unset.
		/// </summary>
		readonly Dictionary<string, string> saved = settings.ToDictionary(s => s, Environment.GetEnvironmentVariable);
		/// <summary>
		/// GetTempFileName creates both files; data is deleted at once so the host starts without a
		/// data file.
		/// </summary>
		readonly string prefs = Path.GetTempFileName(), data = Path.GetTempFileName();
		readonly Server.Host host;

		public FacebookTests() {
			File.Delete(data);
			int port = FreePort();
			// The HTTP port and the room port are separate; each FreePort call closes its listener
			// before returning, so the host binds the port afterwards.
			host = new Server.Host(new Server.Settings { Port = port, RoomPort = FreePort(), DataFile = data });
			Environment.SetEnvironmentVariable("PARSE_SERVER_URL", "http://127.0.0.1:" + port + "/");
			Environment.SetEnvironmentVariable("VERSION_SERVER_URL", "http://127.0.0.1:" + port + "/");
			Environment.SetEnvironmentVariable("FACEBOOK_USER_ID", "1000123");
			Environment.SetEnvironmentVariable("FACEBOOK_USER_NAME", "Ann Example");
			Engine.PlayerPrefsPath = prefs;
			Engine.Log = new StringWriter();
			NewRun();
		}

		public void Dispose() {
			Engine.Reset();
			Engine.PlayerPrefsPath = null;
			Engine.Log = Console.Out;
			host.Dispose();
			foreach(var s in saved) Environment.SetEnvironmentVariable(s.Key, s.Value);
			File.Delete(prefs);
			File.Delete(data);
		}

		/// <summary>
		/// Port 0 lets the system pick an unused loopback port, read back from the listener before
		/// it stops.
		/// </summary>
		static int FreePort() {
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>A new run of the Player, as a new process: no Parse user in memory, the Facebook SDK not yet started.</summary>
		static void NewRun() {
			// Clears what a new process would start without: engine state, Parse's current user
			// and the SDK's initialized flag, the last two set to their empty values through
			// reflection.
			Engine.Reset();
			typeof(ParseUser).GetProperty("CurrentUser").SetValue(null, null);
			typeof(FB).GetProperty("IsInitialized").SetValue(null, false);
			Scene.Build();
			Scene.Settle();
		}

		/// <summary>
		/// A part the view doesn't show reads as "", so tests compare with "" rather than null.
		/// </summary>
		static string Part(string name) { return Scene.View().FirstOrDefault(p => p.Key == name).Value ?? ""; }

		/// <summary>Lets frames run, as the player waits, until done (the server answers on other threads).</summary>
		static void Until(Func<bool> done) {
			// At most 500 rounds of a 10 ms sleep plus a settled frame; the final assert turns a
			// timeout into a failure.
			for(int i = 0; i < 500 && !done(); ++i) {
				Thread.Sleep(10);
				Scene.Settle();
			}
			Assert.True(done());
		}

		/// <summary>
		/// Also waits for no popup, so the screen is ready for the next line.
		/// </summary>
		static void Screen(string screen) { Until(() => Part("screen") == screen && Part("popup") == ""); }

		static void Do(params string[] lines) {
			foreach(string line in lines) {
				// Scene.Do answers null when the line ran, and an error text otherwise.
				Assert.Null(Scene.Do(line));
				Scene.Settle();
			}
		}

		/// <summary>
		/// Looked up on every use, since NewRun rebuilds the scene and its objects.
		/// </summary>
		static ParseInterface Parse { get { return UnityEngine.Object.FindObjectOfType<ParseInterface>(); } }

		[Fact]
		public void FacebookSignInCreatesTheLinkedAccountThenFindsItWithItsGames() {
			Do("FlowMan.ClickedOnlineGame");
			Screen("Screen_SignIn");
			Do("FlowMan.SignInWithFacebook");
			Screen("Screen_ChooseOnlineGame");
			string id = ParseUser.CurrentUser.ObjectId, code = null;
			// Failure sets code to "failed", so the wait below ends either way and the later
			// license-plate compare catches the failure.
			Parse.CreateOnlineGame("2~Night shift~7~15~1~8~2~False~rookie", 2, c => code = c, () => code = "failed");
			Until(() => code != null);

			// Signing out and in again must find the account made above, not make a second one.
			Do("FlowMan.SignOut", "FlowMan.SignInWithFacebook");
			Screen("Screen_ChooseOnlineGame");
			Assert.Equal(id, ParseUser.CurrentUser.ObjectId);
			Assert.Equal("Ann E.", ParseUser.CurrentUser.Get<string>("displayName"));
			List<ParseInterface.OnlineGameInfo> games = null;
			Parse.GetMyOnlineGames(g => games = g, () => games = new List<ParseInterface.OnlineGameInfo>());
			Until(() => games != null);
			Assert.Equal(code, games.Single().licensePlate);
			Assert.Equal("Night shift", games[0].name);
		}

		[Fact]
		public void KeepMeSignedInWithFacebookSignsANewRunInWithoutAsking() {
			Do("FlowMan.ClickedOnlineGame");
			Screen("Screen_SignIn");
			Do("click KeepMeSignedInToggle", "FlowMan.SignInWithFacebook");
			Screen("Screen_ChooseOnlineGame");
			string id = ParseUser.CurrentUser.ObjectId;
			// Ends this run after the session was kept by the toggle above.
			Do("quit");

			// Facebook would now cancel a log-in: the new run signs in with the kept session.
			Environment.SetEnvironmentVariable("FACEBOOK_USER_ID", null);
			NewRun();
			Do("FlowMan.ClickedOnlineGame");
			Screen("Screen_ChooseOnlineGame");
			Assert.Equal(id, ParseUser.CurrentUser.ObjectId);
		}

		[Fact]
		public void SignOutEndsBothSessionsAndACancelledLogInLeavesTheSignInScreen() {
			Do("FlowMan.ClickedOnlineGame");
			Screen("Screen_SignIn");
			Do("FlowMan.SignInWithFacebook");
			Screen("Screen_ChooseOnlineGame");
			Do("FlowMan.SignOut");
			Assert.Equal("Screen_SignIn", Part("screen"));
			Assert.False(FB.IsLoggedIn);
			Assert.Null(ParseUser.CurrentUser);

			// An empty id, unlike the null of the other test, makes the next log-in one the user
			// cancels; it must leave no popup and no Facebook session.
			Environment.SetEnvironmentVariable("FACEBOOK_USER_ID", "");
			Do("FlowMan.SignInWithFacebook");
			Assert.Equal("Screen_SignIn", Part("screen"));
			Assert.Equal("", Part("popup"));
			Assert.False(FB.IsLoggedIn);
		}

		[Fact]
		public void WithTheServerGoneTheFacebookSignInFailsToTheCreateAccountPopup() {
			Do("FlowMan.ClickedOnlineGame");
			Screen("Screen_SignIn");
			// With the host stopped, the Parse sign-in after a successful Facebook step has
			// nothing to answer it.
			host.Dispose();
			Do("FlowMan.SignInWithFacebook");
			Until(() => Part("popup") == "Popup_CreateAccount");
			Assert.Null(ParseUser.CurrentUser);
		}
	}
}
