/*
 * Runs the same client contract tests against each cloud back end, with a local Host serving both
 * of them over HTTP on loopback. Each subclass supplies its client through NewClient, and each
 * test gets a fresh Host, data file and client from the constructor. The client API answers
 * through callbacks, so Wait turns one call into a value and Until calls client.Update until that
 * answer arrives. Assertions then read the Host's registry or its data file to check what the
 * server recorded.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GaldaTec.CloudDB;
using Server;
using Xunit;

namespace Precinct.Tests.CloudDB {
	// The jobs of IClient, run for each back end against the server stand-in on a free loopback port.
	public abstract class ClientTests : IDisposable {
		/// <summary>
		/// Game settings sent when creating a game; its second '~' field is the name that
		/// GetMyOnlineGames reports back as "Night shift".
		/// </summary>
		const string Config = "2~Night shift~7~15~1~8~2~False~rookie";
		readonly string dataFile = Path.GetTempFileName();
		readonly Host host;
		protected readonly IClient client;

		protected ClientTests() {
			// The temp file is deleted so the Host starts with no saved data; only its path is
			// kept.
			File.Delete(dataFile);
			// Port 0 makes the OS choose a free port, which is read and then released for the Host
			// to bind.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			host = new Host(new Settings { Port = port, DataFile = dataFile });
			// Both back-end URLs are set before NewClient runs, so the client is created while
			// they point at this test's Host.
			Environment.SetEnvironmentVariable("PARSE_SERVER_URL", "http://127.0.0.1:" + port + "/");
			Environment.SetEnvironmentVariable("BRAINCLOUD_SERVER_URL", "http://127.0.0.1:" + port + "/braincloud/");
			client = NewClient();
		}

		protected abstract IClient NewClient();

		/// <summary>
		/// Signs out before the Host goes away, then clears the URLs and the data file so the next
		/// test starts clean.
		/// </summary>
		public void Dispose() {
			client.SignOut();
			host.Dispose();
			Environment.SetEnvironmentVariable("PARSE_SERVER_URL", null);
			Environment.SetEnvironmentVariable("BRAINCLOUD_SERVER_URL", null);
			File.Delete(dataFile);
		}

		// Pumps the client until the condition holds.
		void Until(Func<bool> condition) {
			// Ten-second deadline; past it the test fails with "No answer in time" and does not
			// hang.
			DateTime end = DateTime.UtcNow.AddSeconds(10);
			while(!condition()) {
				Assert.True(DateTime.UtcNow < end, "No answer in time");
				// Answers reach the callbacks only while the client is pumped, so Update runs on
				// every pass.
				client.Update();
				Thread.Sleep(5);
			}
		}

		/// <summary>
		/// Start receives a callback that completes the task; TrySetResult keeps the first answer
		/// if both the success and the failure callbacks fire.
		/// </summary>
		T Wait<T>(Action<Action<T>> start) {
			var answer = new TaskCompletionSource<T>();
			start(a => answer.TrySetResult(a));
			Until(() => answer.Task.IsCompleted);
			return answer.Task.Result;
		}

		protected string SignUp(string email) {
			return Wait<string>(done => client.CreateAccount(email, email.Split('@')[0], "pw-" + email, () => done("ok"), r => done(r.ToString())));
		}

		protected string SignIn(string email) {
			return Wait<string>(done => client.SignIn(email, "pw-" + email, () => done("ok"), r => done(r.ToString())));
		}

		string CreateGame() {
			// Success gives "status code", for example "LoggedIn ABC"; the last space-separated
			// word is the invite code.
			return Wait<string>(done => client.CreateOnlineGame(Config, 2, (s, code) => done(s + " " + code), r => done(r.ToString()))).Split(' ').Last();
		}

		/// <summary>
		/// The result is the status or the failure reason as text, for example "LoggedIn",
		/// "Unknown" or "Full".
		/// </summary>
		string Accept(string code) {
			return Wait<string>(done => client.AcceptInvite(new GameCode(code), s => done(s.ToString()), r => done(r.ToString())));
		}

		// ann creates a game, bob signs up and accepts it.
		string GameOfAnnAndBob() {
			SignUp("ann@example.com");
			string code = CreateGame();
			// Bob is left signed in when this returns, so callers act as Bob.
			client.SignOut();
			SignUp("bob@example.com");
			Assert.Equal("LoggedIn", Accept(code));
			return code;
		}

		[Fact]
		public void CreateAccountSignsTheNewUserIn() {
			Assert.Equal("ok", SignUp("ann@example.com"));
			Assert.Equal("ann@example.com", host.Registry.FindUser(client.User.Id).Email);
		}

		[Fact]
		public void SignInFindsTheAccountOrAsksToCreateIt() {
			SignUp("ann@example.com");
			string id = client.User.Id;
			client.SignOut();
			Assert.Equal("ok", SignIn("ann@example.com"));
			Assert.Equal(id, client.User.Id);
			// An email with no account fails with MissingProfile rather than some other reason.
			Assert.Equal("MissingProfile", SignIn("nobody@example.com"));
		}

		[Fact]
		public void SignInWithFacebookNamesTheNewUser() {
			Assert.Equal("ok", Wait<string>(done => client.SignInWithFacebook("fb-1", "token", "Ann", () => done("ok"), r => done(r.ToString()))));
			Assert.Equal("Ann", host.Registry.FindUser(client.User.Id).DisplayName);
		}

		[Fact]
		public void SignOutForgetsTheUser() {
			SignUp("ann@example.com");
			client.SignOut();
			Assert.Null(client.User);
		}

		[Fact]
		public void ForgotPasswordRecordsAResetRequest() {
			SignUp("ann@example.com");
			client.SignOut();
			client.ForgotPassword("ann@example.com");
			// Polls the Host's data file until a PasswordResets entry carries this email; Until
			// also keeps the client pumped.
			Until(() => JsonDocument.Parse(File.ReadAllText(dataFile)).RootElement.GetProperty("PasswordResets")
				.EnumerateArray().Any(r => r.GetProperty("Email").GetString() == "ann@example.com"));
		}

		[Fact]
		public void CreateOnlineGameSeatsTheCreator() {
			SignUp("ann@example.com");
			string answer = Wait<string>(done => client.CreateOnlineGame(Config, 2, (s, code) => done(s + " " + code), r => done(r.ToString())));
			Assert.StartsWith("LoggedIn ", answer);
			// The creator takes seat 0 of the game found by the returned code.
			Assert.Equal(client.User.Id, host.Registry.Find(answer.Split(' ')[1]).Seats[0]);
		}

		[Fact]
		public void AcceptInviteSeatsASecondUser() {
			string code = GameOfAnnAndBob();
			Assert.Equal(client.User.Id, host.Registry.Find(code).Seats[1]);
		}

		[Fact]
		public void AcceptInviteRefusesABadCodeAndAFullGame() {
			string code = GameOfAnnAndBob();
			client.SignOut();
			SignUp("cy@example.com");
			// Cy is a third user and the game has two seats, so the real code is refused as Full.
			Assert.Equal("Unknown", Accept("NOSUCH"));
			Assert.Equal("Full", Accept(code));
		}

		[Fact]
		public void GetMyOnlineGamesListsTheGamesAndWhoseTurnItIs() {
			string code = GameOfAnnAndBob();
			// The test expects status "1~Bob to move" to give Data "Bob to move" and MyTurn true
			// for Bob, who holds seat 1.
			host.Registry.SetStatus(host.Registry.Find(code), "1~Bob to move");
			// A failure answers null, and Assert.Single then fails on it.
			var games = Wait<System.Collections.Generic.List<ClientGameDetails>>(done => client.GetMyOnlineGames((s, g) => done(g), r => done(null)));
			ClientGameDetails game = Assert.Single(games);
			Assert.Equal(code, (string)game.Code);
			Assert.Equal("Night shift", game.Name);
			Assert.Equal("Bob to move", game.Data);
			Assert.True(game.MyTurn);
		}
	}

	public class ParseClientTests : ClientTests {
		protected override IClient NewClient() {
			// Parse back end; the 6 is passed to ParseClient as it stands.
			return new ParseClient(new ParseAppInfo(), 6);
		}

		[Fact]
		public void CreateAccountTellsATakenEmailFromAMalformedOne() {
			SignUp("ann@example.com");
			client.SignOut();
			// A second sign-up with the same email is told apart from one that has no '@' at all.
			Assert.Equal("AccountExists", SignUp("ann@example.com"));
			Assert.Equal("BadEmail", SignUp("not-an-email"));
		}

		[Fact]
		public void AFailureThatIsNoParseErrorStillAnswers() {
			// The back end doesn't serve the name localhost, and its "not found" page is no JSON.
			Environment.SetEnvironmentVariable("PARSE_SERVER_URL", Environment.GetEnvironmentVariable("PARSE_SERVER_URL").Replace("127.0.0.1", "localhost"));
			// Sign-up and sign-in both reduce the non-JSON failure to Unknown.
			Assert.Equal("Unknown", SignUp("ann@example.com"));
			Assert.Equal("Unknown", SignIn("ann@example.com"));
		}
	}

	public class BrainCloudClientTests : ClientTests {
		/// <summary>
		/// Minimal handler that only holds the two ids in memory; this class runs only the shared
		/// tests.
		/// </summary>
		class Handler : IBrainCloudClientHandler {
			public string AnonymousId { get; set; }
			public string ProfileId { get; set; }
		}

		protected override IClient NewClient() {
			return new GaldaTec.CloudDB.BrainCloudClient(new BrainCloudAppInfo("precinct", "secret", "1.0"), new Handler());
		}
	}
}
