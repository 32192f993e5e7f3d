using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using Server;
using Xunit;

namespace Precinct.Tests.Online {
	// The room server stand-in, driven through the Photon client stand-in as OnlineClientInterface drives it.
	public class RoomServerTests : IDisposable {
		readonly string dataFile = Path.GetTempFileName();
		Host host;
		int roomPort;

		class Player : LoadBalancingClient {
			readonly List<EventData> events = new List<EventData>();
			public EventData FirstState;
			public Player(string parseId) : base(ConnectionProtocol.Udp) { PlayerName = parseId; }
			public override void OnEvent(EventData e) { events.Add(e); }

			// Services the client until an event with this code (and text, for 66 and 67) arrives, and takes it.
			public EventData Take(byte code, string text = null) {
				for (int i = 0; i < 500; i++, Thread.Sleep(10)) {
					Service();
					EventData e = events.Find(x => x.Code == code && (text == null || Unzip(x).Contains(text)));
					if (e != null) { events.Remove(e); return e; }
				}
				throw new TimeoutException("No event " + code);
			}

			// Into the game's room as Online_Precinct enters it: lobby, join, team, ready, first state, game on.
			public string Enter(int port, string code, bool needFullState, int lastIndex) {
				MasterServerAddress = "127.0.0.1:" + port;
				Connect();
				Take(230);
				OpJoinOrCreateRoom(code, 0, new RoomOptions { IsOpen = true, MaxPlayers = 10 }, null);
				Take(255);
				string team = (string)Take(68).Parameters[1];
				OpRaiseEvent(0, null, true, null);
				OpRaiseEvent(2, new Hashtable { { (byte)0, needFullState }, { (byte)1, lastIndex } }, true, null);
				FirstState = Take(needFullState ? (byte)67 : (byte)66);
				Take(69);
				return team;
			}
		}

		static string Unzip(EventData e) {
			if (e.Code != 66 && e.Code != 67) return "";
			using (var gzip = new GZipStream(new MemoryStream((byte[])e.Parameters[1]), CompressionMode.Decompress))
			using (var text = new StreamReader(gzip, Encoding.Unicode))
				return text.ReadToEnd();
		}

		public RoomServerTests() {
			File.Delete(dataFile);
			Start();
		}

		void Start() {
			roomPort = TestServer.FreePort();
			host = new Host(new Settings { Port = TestServer.FreePort(), RoomPort = roomPort, DataFile = dataFile });
		}

		public void Dispose() {
			host.Dispose();
			File.Delete(dataFile);
		}

		[Fact]
		public void TwoPlayersEnterTheirGameAndChatAndTheGameOutlastsTheServer() {
			User ann = host.Registry.SignUp("ann@example.com", "pw", "ann@example.com", "ann");
			User bob = host.Registry.SignUp("bob@example.com", "pw", "bob@example.com", "bob");
			string code = host.Registry.CreateGame(ann, "2~Night shift~7~15~1~8~2~False~rookie", 2).Code;
			host.Registry.AcceptInvite(bob, code);

			var a = new Player(ann.Id);
			var b = new Player(bob.Id);
			Assert.Equal("1", a.Enter(roomPort, code, true, -1));
			Assert.Equal("2", b.Enter(roomPort, code, true, -1));
			Assert.Equal(1, (int)b.FirstState.Parameters[2]);
			Assert.Contains("bob", Unzip(a.Take(66, "SERVER_SET_USER_INFO")));

			a.OpRaiseEvent(3, new Hashtable { { (byte)2, "CHAT\\hello bob" }, { (byte)1, 1 } }, true, null);
			a.Take(66, "CHAT\\\\player1\\\\hello bob");
			b.Take(66, "CHAT\\\\player1\\\\hello bob");
			Assert.Contains("Choosing Police", host.Registry.Find(code).Status);

			a.Disconnect();
			b.Disconnect();
			host.Dispose();
			Start();
			var again = new Player(ann.Id);
			Assert.Equal("1", again.Enter(roomPort, code, false, 2));
			Assert.Contains("hello bob", Unzip(again.FirstState));
		}
	}
}
