using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Parse;
using Server;
using Xunit;

namespace Precinct.Tests.Online {
	// The back-end stand-in's registry rules, through the Parse client stand-in, on a free loopback port.
	public class ServerTests : IDisposable {
		readonly string dataFile = Path.GetTempFileName();
		Host host;

		public ServerTests() {
			File.Delete(dataFile);
			Start();
		}

		public static int FreePort() {
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		void Start() {
			int port = FreePort();
			host = new Host(new Settings { Port = port, DataFile = dataFile, RoomPort = FreePort() });
			Environment.SetEnvironmentVariable("PARSE_SERVER_URL", "http://127.0.0.1:" + port + "/");
		}

		public void Dispose() {
			host.Dispose();
			Environment.SetEnvironmentVariable("PARSE_SERVER_URL", null);
			File.Delete(dataFile);
		}

		static async Task<ParseUser> SignUp(string email) {
			var user = new ParseUser { Username = email, Password = "pw-" + email, Email = email };
			user.Add("displayName", email.Split('@')[0]);
			await user.SignUpAsync();
			return user;
		}

		static Task<List<object>> Call(string name, Dictionary<string, object> args) {
			return ParseCloud.CallFunctionAsync<List<object>>(name, args);
		}

		static async Task<string> Accept(string code) {
			try { return await ParseCloud.CallFunctionAsync<string>("AcceptInvite", new Dictionary<string, object> { { "licensePlate", code } }); }
			catch(ParseException e) { return e.ToString(); }
		}

		[Fact]
		public async Task SignUpThenLogInAndMistakesAreRefused() {
			string id = (await SignUp("ann@example.com")).ObjectId;
			await ParseUser.LogOutAsync();

			ParseUser user = await ParseUser.LogInAsync("ann@example.com", "pw-ann@example.com");
			Assert.Equal(id, user.ObjectId);
			Assert.Equal("ann", user.Get<string>("displayName"));

			var wrong = await Assert.ThrowsAsync<ParseException>(() => ParseUser.LogInAsync("ann@example.com", "nope"));
			Assert.Equal(ParseException.ErrorCode.ObjectNotFound, wrong.Code);
			var taken = await Assert.ThrowsAsync<ParseException>(() => SignUp("ann@example.com"));
			Assert.Equal(ParseException.ErrorCode.UsernameTaken, taken.Code);
			var bad = await Assert.ThrowsAsync<ParseException>(() => SignUp("ann@"));
			Assert.Equal(ParseException.ErrorCode.InvalidEmailAddress, bad.Code);
		}

		[Fact]
		public async Task GamesAreCreatedAcceptedAndListedAcrossARestart() {
			string ann = (await SignUp("ann@example.com")).ObjectId;
			string code = (string)(await Call("CreateOnlineGame", new Dictionary<string, object> { { "config", "2~Night shift~7~15~1~8~2~False~rookie" }, { "players", 2 } }))[0];
			Assert.Equal(code.ToUpperInvariant(), code);

			string bob = (await SignUp("bob@example.com")).ObjectId;
			Assert.Contains("badCode", await Accept("NOSUCH"));
			Assert.Equal(code, await Accept(code));
			await SignUp("cy@example.com");
			string full = await Accept(code);
			Assert.DoesNotContain("badCode", full);
			Assert.Contains("full", full);

			host.Dispose();
			Start();
			await ParseUser.LogInAsync("bob@example.com", "pw-bob@example.com");
			ParseObject game = (ParseObject)Assert.Single(await Call("GetMyOnlineGames", new Dictionary<string, object>()));
			Assert.Equal(code, game.Get<string>("licensePlate"));
			Assert.Equal("Night shift", game.Get<string>("name"));
			Assert.Equal(ann, game.Get<ParseUser>("player0").ObjectId);
			Assert.Equal(bob, game.Get<ParseUser>("player1").ObjectId);
			Assert.NotNull(game.UpdatedAt);
		}
	}
}
