/*
 * Builds the starting state of a new game from a config string of nine tilde-separated fields,
 * writing it into the game state's tables. It first validates every field and stops early on bad
 * input. It then creates the game row, location and officer rows, card decks, clue placements and
 * player hands. Next it draws the opening emergencies, which place punks, and scatters extra punks
 * across the hoods. Finally it sets the phase and per-turn flags. The name-to-row dictionary built
 * from the locations is shared by the emergency and punk steps, so those rows must exist first.
 */
using System.Collections.Generic;
using HardCore.Blackboard;
using GaldaTec.RulesEngine;

namespace Precinct
{
  public class Precinct_Init : Init
  {
    /// <summary>
    /// Created fresh on each Init call, and only after validation passes. All random choices in
    /// setup come from it: emergency locations, the hoods that get punks, and the witness and
    /// weapon districts.
    /// </summary>
    private System.Random rng;
    public void Init(GameState state, string config)
    {
      // Field order: player count, game name, punk count, map squares, crime, date, emergency
      // count, support vehicle flag, difficulty.
      string[] args = config.Split('~');
      // A wrong field count returns silently; unlike a parse failure, it writes no error row.
      if(args.Length != 9) {
        return;
      }

      int numPlayers = 0;
      int mapSquares = 0;
      int numPunks = 0;
      int crime = 0;
      int numEmergencies = 0;
      int date = 0;
      bool supportVehicle = false;

      // Field 1 (name) and field 8 (difficulty) are free text, so only the other seven are parsed.
      // The first failing parse short-circuits and the raw config is logged as the error.
      if(!int.TryParse(args[0], out numPlayers) ||
         !int.TryParse(args[2], out numPunks) ||
         !int.TryParse(args[3], out mapSquares) ||
         !int.TryParse(args[4], out crime) ||
         !int.TryParse(args[5], out date) ||
         !int.TryParse(args[6], out numEmergencies) ||
         !bool.TryParse(args[7], out supportVehicle)) {
        state.state["error"].New()["badConfig"] = config;
        return;
      }

      string difficulty = args[8];
      // Only these seven difficulty names are accepted; any other value is logged as a bad config.
      if(difficulty != "rookie" &&
         difficulty != "patrol_officer" &&
         difficulty != "sergeant" &&
         difficulty != "lieutenant" &&
         difficulty != "captain" &&
         difficulty != "chief" &&
         difficulty != "custom") {
        state.state["error"].New()["badConfig"] = config;
        return;
      }

      rng = new System.Random();

      Row g = state.state["game"].New();
      g["name"] = args[1];
      g["playerCount"] = numPlayers;
      g["difficulty"] = difficulty;

      // The setup row matching the player count supplies the hand size read below.
      Row setup = state.staticData.data["setup"].Where("players", numPlayers).First();

      g["date"] = date;
      g["maxPunks"] = mapSquares;
      g["activePunks"] = 0;
      g["crime"] = crime;

      g["committedDonuts"] = 0; // not committed any donuts to boss's goodwill initially
      g["committedFastResponseCards"] = new Group<Row>(); // not committed any response cards initially.
      g["noEventDraw"] = false; // used to skip event card draw if murdered in daylight.

      // For example, date 18 gives murdererHood 4 and date 21 gives 1. Dates of 15 or less leave
      // the field unset.
      if(date > 15) {
        g["murdererHood"] = (Number)(22 - date);
      }

      if(supportVehicle) {
        g["supportVehicle"] = state.staticData.data["streets"].Where("name", "3n").First();
      }

      int activePunks = 0;
      int hand = (int)setup.Get<Number>("cards");

      // Keys are static location names, and the values are the new game rows. Dictionary.Add
      // throws if an intersection shares a name with a location.
      Dictionary<string, Row> lookupCityBlock = new Dictionary<string, Row>();

      List<Row> _locations = state.staticData.data["locations"].Get();
      foreach(Row location in _locations)
      {
        Row lrow = state.state["gameLocations"].New();
        lrow["staticLocation"] = location;
        lookupCityBlock.Add(location.Get<Text>("name"), lrow);
      }

      List<Row> _intersections = state.staticData.data["intersection"].Get();  ///// ~ INTERSECTION ~ add new rows to locations rather than using a whole new row
      foreach(Row location in _intersections)
      {
        Row lrow = state.state["gameLocations"].New();
        lrow["staticLocation"] = location;
        lookupCityBlock.Add(location.Get<Text>("name"), lrow);
      }

      List<Row> _officers = state.staticData.data["officers"].Get();
      foreach(Row officer in _officers)
      {
        Row o = state.state["officers"].New();
        o["index"] = officer.Get<Number>("index"); // read css of player to align to index in prog for new game load
        o["location"] = null;
        o["status"] = "alive";
      }

      List<Row> policeCards = state.staticData.data["policeCards"].Get();
      ServerDeck.Init("policeDeck", policeCards, state.state);

      List<Row> eventCards = state.staticData.data["eventCards"].Get();
      ServerDeck.Init("eventDeck", eventCards, state.state);

      List<Row> gangCards = state.staticData.data["gangCards"].Get();
      ServerDeck.Init("gangDeck", gangCards, state.state);

      List<Row> circumstanceCards = state.staticData.data["circumstanceCards"].Get();
      ServerDeck.Init("circumstanceDeck", circumstanceCards, state.state);

      List<Row> cc = state.staticData.data["clue_crimesceneCards"].Get();
      ServerDeck.Init("clue_crimesceneDeck", cc, state.state);
      // Each clue deck's size is stored alongside it, and the same count sizes the matching
      // knownCards string below.
      g["clue_crimesceneDeckSize"] = cc.Count;

      List<Row> wc = state.staticData.data["clue_weaponCards"].Get();
      ServerDeck.Init("clue_weaponDeck", wc, state.state);
      g["clue_weaponDeckSize"] = wc.Count;

      List<Row> mc = state.staticData.data["clue_morgueCards"].Get();
      ServerDeck.Init("clue_morgueDeck", mc, state.state);
      g["clue_morgueDeckSize"] = mc.Count;

      List<Row> witc = state.staticData.data["clue_witnessCards"].Get();
      ServerDeck.Init("clue_witnessDeck", witc, state.state);
      g["clue_witnessDeckSize"] = witc.Count;

      _InitKnownCards(g, "knownCards_weapon", wc.Count);
      _InitKnownCards(g, "knownCards_witness", witc.Count);
      _InitKnownCards(g, "knownCards_morgue", mc.Count);
      _InitKnownCards(g, "knownCards_crimescene", cc.Count);

      // Random.Next(1, 7) returns 1 to 6, so one of "1 Apartments" to "6 Apartments" is chosen.
      // The weapon warehouse is picked the same way. The morgue and crime scene locations are
      // fixed.
      int witnessDistrict = rng.Next(1, 7);
      string witnessLocation = witnessDistrict.ToString() + " Apartments";
      g["clue_witnessLocation"] = state.staticData.data["locations"].Where("name", witnessLocation).First(); // randomise with just the x districts

      int weaponDistrict = rng.Next(1, 7);
      string weaponLocation = weaponDistrict.ToString() + " Warehouse";
      g["clue_weaponLocation"] = state.staticData.data["locations"].Where("name", weaponLocation).First();
      g["clue_morgueLocation"] = state.staticData.data["locations"].Where("name", "1 Morgue").First();
      g["clue_crimesceneLocation"] = state.staticData.data["locations"].Where("name", "4 Parking Lot").First();

      List<Row> upgradeCards = state.staticData.data["upgradeCards"].Get();
      foreach(Row c in upgradeCards) {
        state.state["upgradeDeck"].New()["card"] = c;
      }

      Row startingStreet = state.staticData.data["streets"].Where("name", "3n").First();

      for(int playerIndex = 0; playerIndex < numPlayers; ++playerIndex) {
        Row player = state.state["players"].New();
        // Every player starts on street "3n", the same street the support vehicle uses.
        player["street"] = startingStreet;
        player["playerID"] = "player" + (playerIndex + 1);
        player["car"] = "marked";

        // Draw police cards (in hand)
        Group<Row> policeCardsDrawn = new Group<Row>();
        // Each player draws the setup's card count from the shared police deck in turn, so later
        // players get later cards.
        for(int cardIndex = 0; cardIndex < hand; ++cardIndex) {
          policeCardsDrawn.Add(ServerDeck.Draw("policeDeck", state.state));
        }

        List<Row> _startingHand = (List<Row>)policeCardsDrawn;

        // A second group holding the same drawn card rows is kept as startingHand, separate from
        // the hand group.
        Group<Row> startingHand = new Group<Row>();
        foreach(Row card in _startingHand) {
          startingHand.Add((Value)card);
        };

        player["startingHand"] = startingHand;
        player["hand"] = policeCardsDrawn;

        player["donuts"] = 0;
        player["chosenAction"] = "none";
        player["skill_arrest"] = 1;
        player["skill_investigate"] = 1;
        player["skill_emergency"] = 1;
        player["hospitalized"] = false;
      }

      List<Row> districts = new List<Row>();
      Dictionary<string, int> colorToEvents = new Dictionary<string, int>();
      // // Draw emergencies
      for(int emergencyIndex = 0; emergencyIndex < numEmergencies; ++emergencyIndex) {

        bool redo = false;
        Row eventCard = null;
        Row emergencyRow = null;
        string color = "";
        // Each pass draws one event card and keeps redrawing until it accepts a card and a free
        // location for it.
        do {
          eventCard = ServerDeck.Draw("eventDeck", state.state);
          redo = false;

          // Only emergency and traffic cards qualify. Other event types are discarded back and the
          // loop draws again.
          if(eventCard.Get<Text>("type") != "emergency" && eventCard.Get<Text>("type") != "traffic") {
            redo = true;
            ServerDeck.Discard("eventDeck", eventCard, state.state);
          }
          else {
            color = eventCard.Get<Text>("color");
            int num;
            // A colour may hold at most two emergencies, and only one colour may reach two. For
            // example, after red, red, blue, a second blue is rejected because red already has 2.
            // Rejected coloured cards are not discarded.
            if(colorToEvents.TryGetValue(color, out num)) {
              if(num >= 2) {
                redo = true;
              }
              else if(num == 1 && colorToEvents.ContainsValue(2)) {
                redo = true;
              }
            }
          }

          if(!redo) {
            // A location is picked at random from the card's list. No two emergencies may share a
            // location.
            List<Row> cardLocations = (List<Row>)eventCard.Get<Group<Row>>("location");
            emergencyRow = cardLocations[rng.Next(cardLocations.Count)];
            if(districts.Contains(emergencyRow)) {
              // With every location already taken, the whole card is redrawn; otherwise
              // locations are rerolled until a free one comes up.
              if(cardLocations.TrueForAll(districts.Contains)) {
                redo = true;
              }
              else {
                while(districts.Contains(emergencyRow)) {
                  emergencyRow = cardLocations[rng.Next(cardLocations.Count)];
                }
              }
            }
          }
        } while(redo);

        // The chosen location is recorded so later emergencies avoid it.
        districts.Add(emergencyRow);

        if(!colorToEvents.ContainsKey(color)) {
          colorToEvents[color] = 0;
        }
        colorToEvents[color]++;
        Row e = state.state["currentEmergencies"].New();
        string districtName = emergencyRow.Get<Text>("name");
        e["card"] = eventCard;
        e["location"] = emergencyRow;
        lookupCityBlock[districtName]["emergency"] = e;
        // The second emergency of a colour is marked urgent; the first is not.
        e["urgent"] = (colorToEvents[color] >= 2);
        int punks_on_emergency = (int)eventCard.Get<Number>("punks");
        if(punks_on_emergency > 0) {
          // The card's punks go into one random hood from 1 to 6. A missing punks value counts as
          // 0, so 2 punks added to a hood holding 1 gives 3.
          int randomHood = rng.Next(1, 7);
          string hood = randomHood + " Hood";
          Number punksInHood = lookupCityBlock[hood].Get<Number>("punks");
          lookupCityBlock[hood]["punks"] = punks_on_emergency + (punksInHood == null ? 0 : (int)punksInHood);
          activePunks += punks_on_emergency;
          g["activePunks"] = activePunks;
        }

        // draw circumstance card for "unknown circumstance" emergencies
        if(eventCard.Get<Bool>("unknownCircumstances")) {
          Row circumstanceCard = ServerDeck.Draw("circumstanceDeck", state.state);
          e["circumstance"] = circumstanceCard;
          e["circumstanceHidden"] = true;
        }
      }

      // this commits to a number of random punks due, rather than the correct amount, but avoid setup quickly getting longer because of checking each new punk against the dice roll
      int punksToAdd = numPunks;
      // The total is capped at mapSquares. For example, numPunks 5 with 3 emergency punks and
      // mapSquares 6 adds only 3.
      if((punksToAdd + activePunks) > mapSquares) {
        punksToAdd = mapSquares - activePunks;
      }

      for(int punk = 0; punk < punksToAdd; ++punk) {
        bool isDoneRandom = true;
        int hoodPunksCount;
        Row Hood = null;
        do {
          isDoneRandom = true;
          // Hoods are rerolled until one holds fewer than 3 punks, so this step never takes a hood
          // past 3. Emergency punks placed earlier are not limited this way.
          string hoodname = (rng.Next(6) + 1) + " Hood";
          Hood = lookupCityBlock[hoodname];
          if(lookupCityBlock[hoodname].Get<Number>("punks") == null) {
            hoodPunksCount = 0;
          }
          else{
            hoodPunksCount = (int)lookupCityBlock[hoodname].Get<Number>("punks");
          }

          if(hoodPunksCount >= 3) {
            isDoneRandom = false;
          }
          else{
            isDoneRandom = true;
          }
        } while (!isDoneRandom);
        Hood["punks"] = hoodPunksCount + 1;
      }

      // activePunks now counts both emergency punks and the scattered punks.
      activePunks += punksToAdd;
      g["activePunks"] = activePunks;

      // Set the starting player
      g["currentPlayer"] = state.state["players"].Where("playerID", "player1").First();

      // Setup fake game state
      g["phase"] = "choosePolice";
      // Only player1, the starting current player, gets a speed value here.
      Row cp = g.Get<Row>("currentPlayer");
      cp["speed"] = 3;

      //support vehicle specific
      g["supportVehicleMoved"] = false;
      // These flags and counters start each turn state at its untouched value.
      g["supportVehicleMovesLeft"] = 3;

      g["playerMoved"] = false;

      //resourceful
      g["skill_resourceful_choice_made"] = false;

      //coordinator
      g["skill_coordinator_used"] = false;

      //commited
      g["skill_committed_choice_made"] = false;

      //intuition
      g["skill_intuition_choice_made"] = false;
      g["murdererArrestable"] = false;

      //boss
      g["federalAgents"] = 1;
      // The boss's starting pool is one federal agent and two SWAT units.
      g["SWAT"] = 2;
      g["swatCommitted"] = false;
      g["allocateResources_givenToSelf"] = false;
      g["allocateResources_givenToOther"] = false;
      g["allocateResources"] = new Group<Row>();
      g["specialsPreventPoliceDraw"] = new Group<Row>();
    }

    /// <summary>
    /// Builds a comma-separated list of count entries, each "-1". For example, count 3 gives
    /// "-1,-1,-1". A count of 0 or less still yields a single "-1".
    /// </summary>
    private void _InitKnownCards(Row game, string column, int count) {
        string s = "";
        for(int i = 0; i < count - 1; ++i) {
          s += "-1,";
        }
        s += "-1";
        game[column] = s;
    }
  }
}
