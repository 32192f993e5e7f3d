/*
 * Computes rule values for a game from the shared GameState. These cover attempt counts and target
 * values for investigate, arrest and emergency actions, movement range and reachable streets, and
 * flags for active special events. Public methods read the first row of the "game" table, its
 * currentPlayer and targetEmergency rows, and the "players", "currentEmergencies" and
 * "gameLocations" tables. Street data comes from staticData. Emergency results combine a private
 * base calculation with a circumstance modifier; the "Known" variants apply that modifier only
 * when circumstanceHidden compares equal to false. Movement queries share one breadth-first
 * search, _CalcMoves, over the static street graph.
 */
using System.Collections.Generic;
using System.Linq;
using HardCore.Blackboard;
using GaldaTec.RulesEngine;

namespace Precinct {
  /// <summary>
  /// Static class with no mutable fields; each call recomputes from the GameState passed in, so
  /// results follow whatever the state holds at call time.
  /// </summary>
  public static class Helpers {

    /// <summary>
    /// Returns the playerIDs of players other than the current one whose street touches the target
    /// emergency, plus the label "supportVehicle" when that row is set and also touches it. Only
    /// traffic emergencies get this help. _GetBaseEmergencyAttempts adds one attempt per entry in
    /// the returned list.
    /// </summary>
    public static List<string> GetAdjacentPlayersWhoCanHelpWithEmergency(GameState state)
    {
      List<string> adjacentPlayers = new List<string>();
      Row game              = state.state["game"].First();
      Row emergency         = game.Get<Row>("targetEmergency");

      // Any non-traffic card returns the empty list, which makes _GetBaseEmergencyAttempts count
      // same-street players instead.
      if (emergency.Get<Row>("card").Get<Text>("type") != "traffic")
      {
        return adjacentPlayers;
      }

      List<Row> playerInstances = state.state["players"].Get();
      foreach (Row playerInstance in playerInstances) {

        if (playerInstance == game.Get<Row>("currentPlayer"))
        {
          // Not self
          continue;
        }

        Row playerStreet = playerInstance.Get<Row>("street");

        // The card index is truncated through float to int; AdjacentToThisEmergency then finds the
        // emergency again by that index in currentEmergencies.
        if (AdjacentToThisEmergency(state, playerStreet, (int)(float)emergency.Get<Row>("card").Get<Number>("index")))
        {
          adjacentPlayers.Add(playerInstance.Get<Text>("playerID"));
        }
      }

      // The support vehicle row is passed where a street is expected, so it is read for its own
      // entries and intersections groups.
      Row supportVehicle = game.Get<Row>("supportVehicle");

      if (supportVehicle != null)
      {
        if (AdjacentToThisEmergency(state, supportVehicle, (int)(float)emergency.Get<Row>("card").Get<Number>("index")))
        {
          // A fixed label rather than a playerID, so the list can mix player IDs with this one
          // name.
          adjacentPlayers.Add("supportVehicle");
        }
      }

      return adjacentPlayers;
    }

    /// <summary>
    /// Sums the current player's investigate attempts: skill_investigate, +1 if the support vehicle
    /// equals their street row, +1 per other player in that street, +1 per "investigation" upgrade
    /// (at most two), each committed card's iconcount, committedDonuts, and +1 for an "unmarked"
    /// car. Example: skill 2, one teammate in the street, one upgrade, cards with icons 1 and 2,
    /// one donut, unmarked car gives 2+1+1+3+1+1 = 9. Every Number is truncated via float to int,
    /// and no cap is applied.
    /// </summary>
    public static int GetInvestigateAttempts(GameState state)
    {
      int attempts = 0;
      Row game = state.state["game"].First();
      Row currentPlayer = game.Get<Row>("currentPlayer");

      //  Base
      int investigateSkill = (int)(float)currentPlayer.Get<Number>("skill_investigate");
      attempts += investigateSkill;

      //  Support Vehicle in same street
      Row supportVehicle = game.Get<Row>("supportVehicle");
      if (supportVehicle == currentPlayer.Get<Row>("street"))
      {
        attempts++;
      }

      //  Others in same street
      List<Row> playerInstances = state.state["players"].Get();
      foreach (Row playerInstance in playerInstances) {

        if (playerInstance == currentPlayer)
        {
          // Not self
          continue;
        }

        if (playerInstance.Get<Row>("street") == currentPlayer.Get<Row>("street"))
        {
          attempts++;
        }
      }

      // Player Upgrades
      Row upgrade1 = currentPlayer.Get<Row>("upgrade1");
      Row upgrade2 = currentPlayer.Get<Row>("upgrade2");

      if (upgrade1 != null && upgrade1.Get<Text>("type") == "investigation")
      {
        attempts ++;
      }

      if (upgrade2 != null && upgrade2.Get<Text>("type") == "investigation")
      {
        attempts ++;
      }

      // Committed Cards
      List<Row> committedCards = (List<Row>)game.Get<Group<Row>>("committedCards");
      foreach (Row card in committedCards)
      {
        attempts += (int)(float)card.Get<Number>("iconcount");
      }

      attempts += (int)(float)game.Get<Number>("committedDonuts");

      // Only investigation gets the car bonus; GetArrestAttempts has no car check.
      if (currentPlayer.Get<Text>("car") == "unmarked")
      {
        attempts += 1;
      }

      return attempts;
    }

    /// <summary>
    /// Same sum as GetInvestigateAttempts but with skill_arrest and "arrest" upgrades, no car
    /// bonus, and one more per committedOfficers entry. Example: skill 3, support vehicle in the
    /// street, two committed officers, two donuts and no cards gives 3+1+2+2 = 8. GetArrestChance
    /// supplies the target these attempts are measured against.
    /// </summary>
    public static int GetArrestAttempts(GameState state)
    {
      int attempts = 0;

      Row game           = state.state["game"].First();
      Row currentPlayer  = game.Get<Row>("currentPlayer");


      // Player Skill
      int arrestSkill = (int)(float)currentPlayer.Get<Number>("skill_arrest");
      attempts += arrestSkill;

      // Support Vehicle in the same street
      Row supportVehicle = game.Get<Row>("supportVehicle");
      if (supportVehicle == currentPlayer.Get<Row>("street"))
      {
        attempts++;
      }

      // Other Players in same street
      List<Row> playerInstances = state.state["players"].Get();
      foreach (Row playerInstance in playerInstances) {

        if (playerInstance == currentPlayer)
        {
          // Not self
          continue;
        }

        if (playerInstance.Get<Row>("street") == currentPlayer.Get<Row>("street"))
        {
          attempts++;
        }
      }

      // Player Upgrades
      Row upgrade1 = currentPlayer.Get<Row>("upgrade1");
      Row upgrade2 = currentPlayer.Get<Row>("upgrade2");

      if (upgrade1 != null && upgrade1.Get<Text>("type") == "arrest")
      {
        attempts ++;
      }

      if (upgrade2 != null && upgrade2.Get<Text>("type") == "arrest")
      {
        attempts ++;
      }

      // Committed Cards
      List<Row> committedCards = (List<Row>)game.Get<Group<Row>>("committedCards");
      foreach (Row card in committedCards)
      {
        attempts += (int)(float)card.Get<Number>("iconcount");
      }

      attempts += (int)(float)game.Get<Number>("committedDonuts");

      // Committed Officers
      List<Row> committedOfficers = (List<Row>)game.Get<Group<Row>>("committedOfficers");
      // Each committed officer adds exactly one, independent of that officer's own skills.
      attempts += committedOfficers.Count;

      return attempts;
    }

    /// <summary>
    /// Resolves the hood number to its live location row through GetPunksGameLocation and returns
    /// its punks value truncated to int. A location with no punks value counts as 0.
    /// </summary>
    public static int PunksInHood(GameState state, int hood)
    {
      Row locationInstance  = GetPunksGameLocation(state.state, state.staticData.data, hood);
      Number punks          = locationInstance.Get<Number>("punks");
      if (punks == null)
      {
        return 0;
      }

      int punkCount         = (int)((float)punks);
      return punkCount;
    }

    /// <summary>
    /// Attempts before any circumstance: skill_emergency, +2 when swatCommitted, then one per
    /// helper from GetAdjacentPlayersWhoCanHelpWithEmergency. Only when that list is empty does it
    /// instead add one per other player in the current street and one for the support vehicle
    /// there, so the two helper counts are never both added. Emergency upgrades, card icons and
    /// donuts follow. Example: skill 2, SWAT, two adjacent helpers, one upgrade and one donut gives
    /// 2+2+2+1+1 = 8.
    /// </summary>
    private static int _GetBaseEmergencyAttempts(GameState state)
    {
      int attempts = 0;

      Row game           = state.state["game"].First();
      Row currentPlayer  = game.Get<Row>("currentPlayer");


      // Player Skill
      int emergencySkill = (int)(float)currentPlayer.Get<Number>("skill_emergency");
      attempts += emergencySkill;

      // Support Vehicle in the same street
      Row supportVehicle = game.Get<Row>("supportVehicle");

      // SWAT
      if ((bool)game.Get<Bool>("swatCommitted"))
      {
        attempts += 2;
      }

      // Adjacent Traffic Cops who are not busy
      List<string> adjacentCopsWhoCanHelp =Helpers.GetAdjacentPlayersWhoCanHelpWithEmergency(state);
      attempts += adjacentCopsWhoCanHelp.Count;

      // Other Players in same street if no adjacency
      if (adjacentCopsWhoCanHelp.Count == 0)
      {
        List<Row> playerInstances = state.state["players"].Get();
        foreach (Row playerInstance in playerInstances) {

          if (playerInstance == currentPlayer)
          {
            // Not self
            continue;
          }

          if (playerInstance.Get<Row>("street") == currentPlayer.Get<Row>("street"))
          {
            attempts++;
          }
        }

        if (supportVehicle == currentPlayer.Get<Row>("street"))
        {
          attempts++;
        }
      }

      // Player Upgrades
      Row upgrade1 = currentPlayer.Get<Row>("upgrade1");
      Row upgrade2 = currentPlayer.Get<Row>("upgrade2");

      if (upgrade1 != null && upgrade1.Get<Text>("type") == "emergency")
      {
        attempts ++;
      }

      if (upgrade2 != null && upgrade2.Get<Text>("type") == "emergency")
      {
        attempts ++;
      }
      

      // Committed Cards
      List<Row> committedCards = (List<Row>)game.Get<Group<Row>>("committedCards");
      foreach (Row card in committedCards)
      {
        attempts += (int)(float)card.Get<Number>("iconcount");
      }

      attempts += (int)(float)game.Get<Number>("committedDonuts");

      return attempts;
    }

    /// <summary>
    /// Target value for the emergency: the card's difficulty, lowered by one per committed
    /// redirect-traffic card when the card type is "traffic". Example: difficulty 5 with two
    /// redirect cards gives 3. No floor or cap is applied here, unlike GetArrestChance.
    /// </summary>
    private static int _GetBaseEmergencyChance(GameState state)
    {  
      Row game           = state.state["game"].First();
      Row emergency      = game.Get<Row>("targetEmergency");
      Row card           = emergency.Get<Row>("card");
      int emergencyChance = (int)(float)card.Get<Number>("difficulty");

      if (card.Get<Text>("type") == "traffic")
      {
        Row  gameData      = state.state["game"].First();
        List<Row> committedRedirectTraffic = (List<Row>)gameData.Get<Group<Row>>("committedRedirectTrafficCards");
        emergencyChance -= committedRedirectTraffic.Count;
      }

      return emergencyChance;
    }

    /// <summary>
    /// Maps the circumstance type to an attempt delta. angryDog, punks and shotgun give -1.
    /// notRespect and respect give -1 or +1 only for a "marked" car. hostage and bomb subtract the
    /// committed cards' total iconcount, cancelling the card bonus already in the base. Example:
    /// committed icons 2 and 1 under a hostage add +3 in the base and -3 here, a net 0 from cards.
    /// A null circumstance or unlisted type gives 0.
    /// </summary>
    private static int _GetCircumstanceModifierEmergencyAttempts(GameState state, Row circumstance)
    {
      if (circumstance == null)
      {
        return 0;
      }

      switch ((string)circumstance.Get<Text>("type"))
      {
        // ALL
        case "angryDog":    // -1 Schmoke
        {
          return -1;
        }

        case "punks":       // -1 Schmoke
        {
          return -1;
        } 

        case "shotgun":     // -1 Schmoke
        {
          return -1;
        } 

        case "notRespect":  // -1 on Marked Car 
        {
          if (state.state["game"].First().Get<Row>("currentPlayer").Get<Text>("car") == "marked")
          {
            return -1;
          }
          else
          {
            return 0;
          }
        }

        case "respect":     // +1 on Marked Car
        {
          if (state.state["game"].First().Get<Row>("currentPlayer").Get<Text>("car") == "marked")
          {
            return 1;
          }
          else
          {
            return 0;
          }
        }

        case "hostage":    // -X (X = Total Icons on Committed Cards)
        {
          List<Row>   cards = (List<Row>)state.state["game"].First().Get<Group<Row>>("committedCards");
          int         red = 0;

          foreach (Row card in cards)
          {
            red += (int)(float)card.Get<Number>("iconcount");
          }

          return -red;
        }

        case "bomb":    // -X (X = Total Icons on Committed Cards)
        {
          List<Row>   cards = (List<Row>)state.state["game"].First().Get<Group<Row>>("committedCards");
          int         red = 0;

          foreach (Row card in cards)
          {
            red += (int)(float)card.Get<Number>("iconcount");
          }

          return -red;
        }
      }

      return 0;

    }

    /// <summary>
    /// Only "knife" changes the chance; a null circumstance or any other type gives 0.
    /// </summary>
    private static int _GetCircumstanceModifierEmergencyChance(GameState state, Row circumstance)
    {
      if (circumstance == null)
      {
        return 0;
      }

      switch ((string)circumstance.Get<Text>("type"))
      {
        case "knife":
          return 1; // -1 visually but its difficulty so positive
      }

      return 0;

    }

    /// <summary>
    /// Always applies the circumstance modifier, hidden or not. It differs from
    /// GetEmergencyAttemptsConsideringKnownCircumstances only while circumstanceHidden is not
    /// false.
    /// </summary>
    public static int GetEmergencyAttemptsConsideringCircumstances(GameState state)
    {
      int attempts = _GetBaseEmergencyAttempts(state);

      Row game             = state.state["game"].First();
      Row targetEmergency  =  game.Get<Row>("targetEmergency");

      attempts += _GetCircumstanceModifierEmergencyAttempts(state, targetEmergency.Get<Row>("circumstance"));


      return attempts;
    }

    /// <summary>
    /// Always applies the circumstance chance modifier, whatever circumstanceHidden holds.
    /// </summary>
    public static int GetEmergencyChanceConsideringCircumstances(GameState state)
    {     
      int chance = _GetBaseEmergencyChance(state);

      Row game             = state.state["game"].First();
      Row targetEmergency  =  game.Get<Row>("targetEmergency");
      
      chance += _GetCircumstanceModifierEmergencyChance(state, targetEmergency.Get<Row>("circumstance"));

      return chance;
    }

    /// <summary>
    /// Adds the circumstance modifier only when circumstanceHidden compares equal to false;
    /// otherwise the result is exactly _GetBaseEmergencyAttempts.
    /// </summary>
    public static int GetEmergencyAttemptsConsideringKnownCircumstances(GameState state)
    {
      int attempts = _GetBaseEmergencyAttempts(state);

      Row game             = state.state["game"].First();
      Row targetEmergency  =  game.Get<Row>("targetEmergency");

      Bool circumstanceHidden = targetEmergency.Get<Bool>("circumstanceHidden");
      if (circumstanceHidden == false)
      {
        attempts += _GetCircumstanceModifierEmergencyAttempts(state, targetEmergency.Get<Row>("circumstance"));
      }

      return attempts;
    }
    
    /// <summary>
    /// Chance counterpart of the method above: base chance, plus the knife modifier only when
    /// circumstanceHidden compares equal to false.
    /// </summary>
    public static int GetEmergencyChanceConsideringKnownCircumstances(GameState state)
    {     
      int chance = _GetBaseEmergencyChance(state);

      Row game             = state.state["game"].First();
      Row targetEmergency  = game.Get<Row>("targetEmergency");

      Bool circumstanceHidden = targetEmergency.Get<Bool>("circumstanceHidden");
      if (circumstanceHidden == false)
      {
        chance += _GetCircumstanceModifierEmergencyChance(state, targetEmergency.Get<Row>("circumstance"));
      }

      return chance;
    }

    /// <summary>
    /// Finds each current emergency whose card index equals emergencyID and returns true if its
    /// location row appears in the given street's entries or intersections groups. The street row
    /// must carry both groups. If no emergency has that index, or none of the listed rows is its
    /// location, the result is false. If several emergencies share the index, each is checked in
    /// turn.
    /// </summary>
    public static bool AdjacentToThisEmergency(GameState state, Row staticStreet, int emergencyID)
    {
      List<Row> currentEmergencies = state.state["currentEmergencies"].Get();

      foreach (Row emergency in currentEmergencies)
      {
        if (emergency.Get<Row>("card").Get<Number>("index") == emergencyID)
        {

          List<Row> statics = (List<Row>)staticStreet.Get<Group<Row>>("entries");

          foreach (Row entry in statics)  // Targets need to be like this - location is an object not list
          {
            Row match = state.state["gameLocations"].Where("staticLocation", entry).First();

            if (entry == emergency.Get<Row>("location"))
            {
              return true;
            }
          }

          List<Row> intersections = (List<Row>)staticStreet.Get<Group<Row>>("intersections");

          foreach (Row entry in intersections)  // Targets need to be like this - location is an object not list
          {
            Row match = state.state["gameLocations"].Where("staticLocation", entry).First();

            if (entry == emergency.Get<Row>("location"))
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    // ARREST

    public static int GetArrestChance(GameState state)
    {
      // Chooses the punk count for the arrest target. A non-empty targetSpecial uses the RIOT,
      // JAILBREAK or AMOK counter, and any other value leaves 0. Otherwise targetPunks gives the
      // hood number and PunksInHood reads its count. It adds 2 when the murderer is arrestable in
      // that hood, then clamps to 2..6. Examples: a hood with 1 punk gives 2; 5 punks plus the
      // murderer bonus gives 7, capped to 6.
      int        targetHood             = 0;
      Row        gameData               = state.state["game"].First();

      Text       targetSpecial          = gameData.Get<Text>("targetSpecial");
      int        currentPunks           = 0;

      if ((targetSpecial != null) && (targetSpecial != string.Empty))
      {
        // -1 stands for no hood while a special is targeted; this is the value the murdererHood
        // comparison below sees.
        targetHood = -1;

        switch ((string)targetSpecial)
        {
          case "RIOT":
            {
              currentPunks = (int)(float)gameData.Get<Number>("specialRiotPunks");
              break;
            }

          case "JAILBREAK":
            {
              currentPunks = (int)(float)gameData.Get<Number>("specialJailbreakPunks");
              break;
            }

          case "AMOK":
            {
              currentPunks = (int)(float)gameData.Get<Number>("specialAmokPunks");
              break;
            }
        }
      }
      else
      {
        targetHood   = (int)(float)gameData.Get<Number>("targetPunks");
        currentPunks = PunksInHood(state, targetHood);
      }

      // Special Murderer stuff

      // The murderer can be arrested (and only arrested) in this neighborhood.
      // +2 bonus on the arrest roll if specified in the text passage. 
      // You can never arrest a murderer outside of this neighborhood. 

      bool bonusArrestInHood = false;

      Bool murdererArrestable = gameData.Get<Bool>("murdererArrestable");
      // Both the flag and the hood number may be missing; either missing value leaves the bonus
      // off.
      if ((murdererArrestable != null) && (bool)murdererArrestable)
      {
        Number murdererHood = gameData.Get<Number>("murdererHood");
        if ((murdererHood != null) && ((int)(float)murdererHood == targetHood))
        {
          bonusArrestInHood = true;
        }
      }

      if (bonusArrestInHood)
      {
        currentPunks += 2;
      }


      // Cap
      if (currentPunks > 6)
      {
        return 6;
      }

      // Floor
      if (currentPunks < 2)
      {
        return 2;
      }

      return currentPunks;

    }

    /// <summary>
    /// Returns the raw value of the game field named by specialTarget for the three special punk
    /// counters. Any other name, or a missing value, gives 0. Unlike GetArrestChance it takes the
    /// field name itself and applies no 2..6 clamp.
    /// </summary>
    public static int GetSpecialArrestChance(GameState state, string specialTarget)
    {
      int attempts = 0;

      Row        gameData               = state.state["game"].First();

      switch (specialTarget)
      {
        case "specialRiotPunks":
        case "specialJailbreakPunks":
        case "specialAmokPunks":
        {
          {
            Number count = gameData.Get<Number>(specialTarget);
            
            if (count != null)
            {
              attempts = (int)(float)count;
            }
          }
          break;
        }
      }

      return attempts;
    }

    /// <summary>
    /// Builds the static location name from the hood number, for example 3 becomes "3 Hood". It
    /// finds that row in staticData's locations, then returns the gameLocations row whose
    /// staticLocation refers to it. A null static lookup returns null.
    /// </summary>
    public static Row GetPunksGameLocation(Database state, Database staticData, int hood)
    {
      Row locationInstance = null;

      string storyLocation = hood.ToString() + " Hood";
      Row staticLocation = staticData["locations"].Where("name", storyLocation).First();

      if (staticLocation == null)
      {
        return null;
      }

      locationInstance = state["gameLocations"].Where("staticLocation", staticLocation).First();

      return locationInstance;
    }

    /// <summary>
    /// Finds the start street by name in static data and returns every route _CalcMoves reaches
    /// within the given number of moves. Each route lists the destination first and the start last.
    /// </summary>
    public static List<List<Row>> PossibleMoves(GameState state, string startStreet, int moves)
    {
      Row startNode = state.staticData.data["streets"].Where("name", startStreet).First();
      return _CalcMoves(state, startNode, moves);
    }


    /// <summary>
    /// Index 0 of each route is its destination, because _CalcMoves builds routes backwards. The
    /// result therefore names every street reachable in at most the given moves, including the
    /// start street.
    /// </summary>
    public static List<string> PossibleMoveDestinations(GameState state, string startStreet, int moves)
    {
      Row startNode = state.staticData.data["streets"].Where("name", startStreet).First();

      List<string> possibleDestinations = new List<string>();

      List<List<Row>> allMoves = _CalcMoves(state, startNode, moves);
      foreach (List<Row> moveOptions in allMoves)
      {
        possibleDestinations.Add(moveOptions[0].Get<Text>("name"));
      }

      return possibleDestinations;
    }

    /// <summary>
    /// Runs _CalcMoves with limits 1 through 11 and returns the routes ending at endStreet from the
    /// first limit that reaches it, which is that street's search distance. The result holds at
    /// most one route, since _CalcMoves keeps one node per street. A start equal to the end returns
    /// the one-street route at limit 1. An end not reached within 11 moves gives an empty list.
    /// </summary>
    public static List<List<Row>> ShortestRoutes(GameState state, string startStreet, string endStreet)
    {
      Row startNode = state.staticData.data["streets"].Where("name", startStreet).First();

      int numTry = 1;

      // Silly algo - assume 12 max
      while(numTry < 12)
      {
        List<List<Row>> allMoves = _CalcMoves(state, startNode, numTry);
      
        // Filter all the shortest move routes for ones that match the path of the ones we want
        allMoves.RemoveAll(lr => lr.First().Get<Text>("name") != endStreet);
        if (allMoves.Count > 0)
        {
          return allMoves;
        }
        numTry++;
      }

      return new List<List<Row>>();
    }

    /// <summary>
    /// One node per reached street: moves counts steps from the start on the recorded path, and
    /// previous points one step back toward the start, null at the start itself.
    /// </summary>
    private class SearchNode
    {
      public Row street;
      public int moves;
      public SearchNode previous;
    }

    /// <summary>
    /// Breadth-first search using a List as its queue, always taking index 0. Nodes at the move
    /// limit are collected without expansion. Others reach neighbours through each intersection of
    /// their street, skipping intersections where a current emergency sits. The visited map keeps
    /// one node per street. Each reached node yields one route walked back to the start.
    /// </summary>
    private static List<List<Row>> _CalcMoves(GameState state, Row start, int moves)
    {
      // Breadth First Search
      Dictionary<Row, SearchNode> visited = new Dictionary<Row, SearchNode>();

      List<List<Row>> routes       = new List<List<Row>>();
      List<SearchNode> searchQueue = new List<SearchNode>();
      List<SearchNode> allNodes    = new List<SearchNode>();

      SearchNode startNode = new SearchNode();
      startNode.street = start;
      startNode.moves = 0;
      startNode.previous = null;

      searchQueue.Add(startNode);
      visited.Add(start, startNode);

      while (true)
      {
        if (searchQueue.Count == 0)
        {
          break;
        }

        SearchNode current = searchQueue[0];

        if (current.moves == moves)
        {
          allNodes.Add(current);
          searchQueue.Remove(current);
          continue;
        }

        List<Row> next = new List<Row>();

        List<Row> intersections = new List<Row>(current.street.Get<Group>("intersections").FindAll<Row>());
        if (IsSpecialRiot(state))
        {
          // During a riot, "stickel" gets no exits, so a search can enter that street but not
          // continue past it.
          if (current.street.Get<Text>("name") == "stickel")
          {
            intersections = new List<Row>();
          }
        }

        foreach (Row intersection in intersections)
        {
          // Cannot move between intersections with an emergency

          // Check if there's an emergency here
          bool emergencyHere = false;
          List<Row> currentEmergencies = state.state["currentEmergencies"].Get();
          foreach (Row emergency in currentEmergencies)
          {
            // Only emergencies located on an intersection row block it; the emergency list is
            // re-read for every intersection.
            if (emergency.Get<Row>("location") == intersection)
            {
              emergencyHere = true;
              break;
            }
          }

          if (emergencyHere == true)
          {
            continue;
          }

          List<Row> streets = new List<Row>(intersection.Get<Group>("streets").FindAll<Row>());
          next.AddRange(streets);
        }

        foreach (Row nextStreet in next)
        {
          // A street seen before is re-linked only on a strictly shorter path. It is requeued
          // unless already queued and removed from allNodes so it is output once.
          if (visited.ContainsKey(nextStreet))
          {
            SearchNode existingNode = visited[nextStreet];

            if (current.moves + 1 < existingNode.moves)
            {
              existingNode.moves = current.moves + 1;
              existingNode.previous = current;

              if (searchQueue.Contains(existingNode))
              {
                continue;
              }

              allNodes.Remove(existingNode);
              searchQueue.Add(existingNode);
            }

            continue;
          }

          SearchNode nextNode = new SearchNode();
          nextNode.street = nextStreet;
          nextNode.moves = current.moves + 1;
          nextNode.previous = current;

          searchQueue.Add(nextNode);
          visited.Add(nextStreet, nextNode);
        }

        // Expanded nodes are results too, so the output includes the start and every street
        // reached in fewer moves than the limit.
        allNodes.Add(current);
        searchQueue.Remove(current);
      }

      foreach (SearchNode node in allNodes)
      {
        // Build List for Output
        List<Row> route = new List<Row>();
        // Following previous to the start builds the route in reverse. Example: a path A to B to C
        // gives [C, B, A].
        SearchNode temp = node;
        while (temp != null)
        {
          route.Add(temp.street);
          temp = temp.previous;
        }

        routes.Add(route);
      }

      return routes;
    }

    /// <summary>
    /// False during the amok or escort-van specials, or while specialsPreventPoliceDraw has any
    /// entry; true only when none of these apply.
    /// </summary>
    public static bool CanPoliceCardsBeDrawn(GameState state)
    {
      if (IsSpecialAmok(state))
      {
        return false;
      }

      if (IsSpecialEscortVan(state))
      {
        return false;
      }

      Row game                        = state.state["game"].First();
      List<Row> specialsPreventDraw   = (List<Row>)game.Get<Group<Row>>("specialsPreventPoliceDraw");

      if (specialsPreventDraw.Count == 0)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Same test as _IsSpecial with "specialRiot": a missing flag counts as false. _CalcMoves uses
    /// it to close the exits of "stickel".
    /// </summary>
    public static bool IsSpecialRiot(GameState state)
    {
      Row game =  state.state["game"].First();

      Bool isSpecial = game.Get<Bool>("specialRiot");
      if ((isSpecial == null) || (isSpecial == false))
      {
        return false;
      }

      return true;
    }

    public static bool IsSpecialAmok(GameState state)
    {
      return _IsSpecial(state, "specialAmok");
    }

    public static bool IsSpecialJailbreak(GameState state)
    {
      return _IsSpecial(state, "specialJailbreak");
    }

    public static bool IsSpecialGasLeak(GameState state)
    {
      return _IsSpecial(state, "specialGasLeak");
    }

    public static bool IsSpecialCarTheft(GameState state)
    {
      return _IsSpecial(state, "specialCarTheft");
    }

    public static bool IsSpecialEscortVan(GameState state)
    {
      return _IsSpecial(state, "specialEscortVan");
    }

    /// <summary>
    /// Reads the named Bool flag from the game row; a null or false value gives false. The other
    /// IsSpecial methods share it.
    /// </summary>
    private static bool _IsSpecial(GameState state, string text)
    {
      Row game =  state.state["game"].First();

      Bool isSpecial = game.Get<Bool>(text);
      if ((isSpecial == null) || (isSpecial == false))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Movement range: committedDonuts + speed + one per "speed" upgrade + two per committed
    /// fast-response card. Example: speed 3, one donut, one speed upgrade and one fast-response
    /// card gives 3+1+1+2 = 7.
    /// </summary>
    public static int GetRange(GameState state)
    {
      Row game =  state.state["game"].First();
      Row currentPlayer = game.Get<Row>("currentPlayer");
    
      int committedDonuts = (int)(float)game.Get<Number>("committedDonuts");

      int playerSpeed = (int)(float)currentPlayer.Get<Number>("speed");
      int bonusSpeed = 0;

      Row upgrade1 = currentPlayer.Get<Row>("upgrade1");
      Row upgrade2 = currentPlayer.Get<Row>("upgrade2");

      if (upgrade1 != null && upgrade1.Get<Text>("type") == "speed")
      {
        bonusSpeed++;
      }

      if (upgrade2 != null && upgrade2.Get<Text>("type") == "speed")
      {
        bonusSpeed++;
      }

      List<Row> fastResponseCards = (List<Row>)game.Get<Group<Row>>("committedFastResponseCards");
      int fastResponseBonus = fastResponseCards.Count * 2;

      int range = committedDonuts + playerSpeed + bonusSpeed + fastResponseBonus;
      return range;
    }

    /// <summary>
    /// Maps each player skill field to the upgrade type that raises it. GetPlayerSkill reads it
    /// forward and GetUpgradeSkillName backward; "speed" upgrades have no entry.
    /// </summary>
    private static Dictionary<string, string> skillUpgrades = new Dictionary<string, string>(){
      {"skill_investigate", "investigation"},
      {"skill_arrest", "arrest"},
      {"skill_emergency", "emergency"}
    };

    /// <summary>
    /// Base skill value plus one per upgrade of the matching type, so at most +2. Example:
    /// skill_arrest 2 with one "arrest" upgrade gives 3. The skill must be one of the three
    /// dictionary keys, or the indexer throws KeyNotFoundException. Unlike the attempt methods, it
    /// adds no helpers, cards or donuts.
    /// </summary>
    public static int GetPlayerSkill(Row player, string skill)
    {
      int skillLevel = (int)(float)player.Get<Number>(skill);

      string upgradeSkill = skillUpgrades[skill];
      
      Row upgrade1 = player.Get<Row>("upgrade1");
      Row upgrade2 = player.Get<Row>("upgrade2");

      if (upgrade1 != null && upgrade1.Get<Text>("type") == upgradeSkill)
      {
        skillLevel ++;
      }

      if (upgrade2 != null && upgrade2.Get<Text>("type") == upgradeSkill)
      {
        skillLevel ++;
      }

      return skillLevel;
    }

    /// <summary>
    /// Reverse lookup, for example "arrest" gives "skill_arrest". Any unmapped type, including
    /// "speed", gives an empty string.
    /// </summary>
    public static string GetUpgradeSkillName(string upgradeType)
    {
      foreach (KeyValuePair<string, string> entry in skillUpgrades)
      {
        if (entry.Value == upgradeType)
        {
          return entry.Key;
        }
      }

      return "";
    }

  }
}
