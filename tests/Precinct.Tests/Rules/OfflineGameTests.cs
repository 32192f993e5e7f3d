/*
 * Plays the rules engine offline: an OfflineGame pairs a client with a server game, and Send
 * passes one request through and returns the event strings that result. Several tests also build a
 * separate ServerGame from the client's saved data to act on server state directly. Begun gives a
 * game whose police are chosen and which stands in the move phase. Reload gives a copy rebuilt
 * from another game's saved parts, so one position can be tried many ways. Checks compare phase,
 * events and fingerprints of the server and client states, which must agree after each step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GaldaTec;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using Xunit;

namespace Precinct.Tests.Rules {
	public class OfflineGameTests {
		/// <summary>
		/// One choose-police request per player for the three players of OfflineGame.Config.
		/// </summary>
		static readonly string[] ChoosePolice = {
			"CHOOSE_POLICE\\player1\\Horace Sears", "CHOOSE_POLICE\\player2\\Gloria Odell", "CHOOSE_POLICE\\player3\\Yvonne Pierce" };

		static OfflineGame Begun() {
			var g = new OfflineGame();
			g.Client.Init(OfflineGame.Config);
			foreach(string c in ChoosePolice) g.Send(c);
			g.Send("BEGIN_GAME");
			return g;
		}

		/// <summary>
		/// Builds a new game from the four saved parts of another client, leaving the source
		/// untouched.
		/// </summary>
		static OfflineGame Reload(OfflineGame from) {
			var g = new OfflineGame();
			g.Client.Load(from.Client.GetSaveData(), from.Client.GetEventsData(), from.Client.GetClientCustodian(), from.Client.GetServerCustodian());
			return g;
		}

		[Fact]
		public void NewGameIsPlayedThroughChoosePoliceMoveAndBust() {
			var g = new OfflineGame();
			g.Client.Init(OfflineGame.Config);
			Assert.True(g.Render.On);
			Assert.Equal("ALL", g.Render.Team);
			Assert.Equal("choosePolice", g.Phase);
			Assert.Equal(3, g.Client.GetCurrentState().state["players"].Count);

			Assert.Contains("SET_POLICE\\player1\\Horace Sears", g.Send(ChoosePolice[0]));
			g.Send(ChoosePolice[1]);
			g.Send(ChoosePolice[2]);
			// BEGIN_GAME answers with exactly these two phase events, in this order.
			Assert.Equal(new[] { "PHASE\\premoveSkills", "PHASE\\move" }, g.Send("BEGIN_GAME"));
			Assert.Equal("move", g.Phase);

			// The punks lie where Init's dice put them: find a street within reach from which a bust can be made.
			var saved = Reload(g);
			var state = g.Client.GetCurrentState();
			var may = new Precinct_MayI();
			bool busted = false;
			foreach(string street in Helpers.PossibleMoveDestinations(state, "3n", 3)) {
				var t = Reload(saved);
				Assert.Contains("MOVE\\player1\\" + street, t.Send("MOVE\\" + street));
				Assert.Equal("action", t.Phase);
				Assert.Equal(street, (string)t.Game.Get<Row>("currentPlayer").Get<Row>("street").Get<Text>("name"));
				for(int hood = 1; hood <= 6 && !busted; ++hood) {
					// Only hoods that MayI allows are tried, so a request the server would refuse
					// is never sent.
					if(!may.PleaseMayI("a", -1, "PREPARE_BUSTPUNKS\\" + hood, t.Client.GetCurrentState())) continue;
					Assert.NotEmpty(t.Send("PREPARE_BUSTPUNKS\\" + hood));
					Assert.Contains(t.Send("DO_BUSTPUNKS"), e => e.StartsWith("DIE_ROLL\\"));
					// After the bust the server's and client's fingerprints must match.
					Assert.Equal(t.ServerFingerprint(), OfflineGame.Fingerprint(t.Client.GetCurrentState()));
					busted = true;
				}
				if(busted) break;
			}
			Assert.True(busted, "no street within reach had a bust to make");
		}

		[Fact]
		public void EndOfActionMovesOnAndClientFollowsServer() {
			var g = Begun();
			g.Send("MOVE\\colfax2");
			// Drawing an extra card counts as the action, so END_ACTION is allowed afterwards.
			Assert.NotEmpty(g.Send("DRAW_EXTRA_CARD"));
			// What follows the end of the action (an event card, a choice) is the dice's.
			Assert.Equal("ACTION_ENDED", g.Send("END_ACTION")[0]);
			Assert.NotEqual("action", g.Phase);
			Assert.Equal(g.ServerFingerprint(), OfflineGame.Fingerprint(g.Client.GetCurrentState()));
		}

		[Fact]
		public void RefusedRequestChangesNothing() {
			var g = Begun();
			string before = g.ServerFingerprint();
			string events = g.Client.GetEventsData();
			// MayI refuses END_ACTION before the player has taken an action.
			Assert.False(new Precinct_MayI().PleaseMayI("a", -1, "END_ACTION", g.Client.GetCurrentState()));
			// A second server rebuilt from the client's save data and events receives the request,
			// so its event index and full update can be checked directly.
			var server = new ServerGame(new Precinct_EventProcessor(), OfflineGame.GameData, new Precinct_Init(), g.Client.GetServerCustodian());
			server.Init(g.Client.GetSaveData(), events);
			int last = server.GetFinalEventIndex();
			server.HandleRequest("a", -1, "END_ACTION", new Precinct_MayI(), new Precinct_DoIt());
			Assert.Equal(last, server.GetFinalEventIndex());
			// FullUpdate(-1) must equal the client's save data, so the refused request left the
			// state unchanged.
			Assert.Equal(g.Client.GetSaveData(), server.FullUpdate(-1));
			Assert.Equal(before, g.ServerFingerprint());
		}

		[Fact]
		public void EventCardWhoseLocationsAllHaveEmergenciesIsDiscardedForAnother() {
			var g = Begun();
			var server = new ServerGame(new Precinct_EventProcessor(), OfflineGame.GameData, new Precinct_Init(), g.Client.GetServerCustodian());
			server.Init(g.Client.GetSaveData(), g.Client.GetEventsData());
			GameState state = server.GetState();
			// Picks the first non-special card that has more than one location, then puts an
			// emergency on each of its locations.
			Row card = state.staticData.data["eventCards"].Get().First(c => (string)c.Get<Text>("type") != "special" && ((List<Row>)c.Get<Group<Row>>("location")).Count > 1);
			foreach(Row location in (List<Row>)card.Get<Group<Row>>("location")) state.state["currentEmergencies"].New()["location"] = location;
			state.state["game"].First()["drawnEventCard"] = card;
			// With no free location left the server must draw another card, not look for one for ever.
			Assert.True(Task.Run(() => new Precinct_DoIt().JustDoIt("a", -1, "server_SECOND_HALF_OF_DRAW_EVENT", state)).Wait(10000));
		}

		[Fact]
		public void PeekAtAClueDeckWithOneCardLeftShowsThatCardAlone() {
			// Hartley's gut feeling has player1 peek at a clue deck as the game begins.
			var g = new OfflineGame();
			g.Client.Init(OfflineGame.Config);
			g.Send("CHOOSE_POLICE\\player1\\Cindy Hartley");
			g.Send(ChoosePolice[1]);
			g.Send(ChoosePolice[2]);
			g.Send("BEGIN_GAME");
			Assert.Equal("chooseInvestigationDeck", g.Phase);
			var server = new ServerGame(new Precinct_EventProcessor(), OfflineGame.GameData, new Precinct_Init(), g.Client.GetServerCustodian());
			server.Init(g.Client.GetSaveData(), g.Client.GetEventsData());
			Database state = server.GetState().state;
			while(ServerDeck.CountCards("clue_weaponDeck", state) > 1) ServerDeck.Draw("clue_weaponDeck", state);
			server.HandleRequest("a", -1, "CHOOSE_PEEK_DECK\\weapon", new Precinct_MayI(), new Precinct_DoIt());
			// The test expects -1 in this field and the single card still in the deck.
			Assert.Equal(-1f, (float)state["game"].First().Get<Number>("cluePeekTwo_gutFeeling"));
			Assert.Equal(1, ServerDeck.CountCards("clue_weaponDeck", state));
		}

		[Fact]
		public void RefusedRequestInAFreshGameLeavesItAsItWas() {
			var g = new OfflineGame();
			g.Client.Init(OfflineGame.Config);
			// BEGIN_GAME is refused before the police are chosen, and the server has no events yet to send.
			Assert.Empty(g.Send("BEGIN_GAME"));
			Assert.Equal("choosePolice", g.Phase);
			Assert.Contains("SET_POLICE\\player1\\Horace Sears", g.Send(ChoosePolice[0]));
		}

		[Fact]
		public void BadConfigWritesErrorAndNoGame() {
			foreach(string config in new[] { "3~Game~x~15~1~8~2~False~patrol_officer", "3~Game~7~15~1~8~2~False~general", "3~Game" }) {
				// A null custodian is enough for a server that only runs InitGame.
				var server = new ServerGame(new Precinct_EventProcessor(), OfflineGame.GameData, new Precinct_Init(), null);
				server.InitGame(config);
				Assert.Null(server.GetState().state["game"].First());
				Row error = server.GetState().state["error"].First();
				// Only a config with nine '~' fields is recorded in badConfig; a shorter one
				// leaves no error row.
				if(config.Split('~').Length == 9) Assert.Equal(config, (string)error.Get<Text>("badConfig"));
				else Assert.Null(error);
			}
		}

		[Fact]
		public void SavedGameLoadsAndContinues() {
			var g = Begun();
			g.Send("MOVE\\colfax2");
			var loaded = Reload(g);
			Assert.Equal(OfflineGame.Fingerprint(g.Client.GetCurrentState()), OfflineGame.Fingerprint(loaded.Client.GetCurrentState()));
			Assert.Equal("action", loaded.Phase);
			Assert.NotEmpty(loaded.Send("DRAW_EXTRA_CARD"));
			Assert.Equal("ACTION_ENDED", loaded.Send("END_ACTION")[0]);
			Assert.Equal(loaded.ServerFingerprint(), OfflineGame.Fingerprint(loaded.Client.GetCurrentState()));
		}

		[Fact]
		public void InitCountsThePunksItPlaces() {
			// Five starting emergencies put their punks on random hoods, so two of them share a hood in most games.
			for(int i = 0; i < 10; ++i) {
				var server = new ServerGame(new Precinct_EventProcessor(), OfflineGame.GameData, new Precinct_Init(), null);
				server.InitGame("3~Game~7~20~1~8~5~False~custom");
				Database state = server.GetState().state;
				float placed = 0;
				foreach(Row l in state["gameLocations"].Get()) {
					Number punks = l.Get<Number>("punks");
					// Locations with no punks number count as zero.
					if(punks != null) placed += (float)punks;
				}
				Assert.Equal((float)state["game"].First().Get<Number>("activePunks"), placed);
			}
		}

		[Fact]
		public void ShippedGameDataIsWhatStaticBootstrapBuilds() {
			Assert.Equal(StaticBootstrap.Create(), OfflineGame.GameData);
		}
	}
}
