/*
 * Turns each player or server request into backslash-separated event strings and returns the ones
 * that may be released now. JustDoIt splits the request, dispatches on its first part to a
 * handler, and each handler appends events to the internal_ProcessQueue row of the game state;
 * deck draws, discards and a few game fields are changed directly instead. A "<USERINPUT>" marker
 * in that queue holds back every later event except chat. A handler that needs a player's choice
 * adds the marker, and a later request removes it with <COMPLETE> so the held events flow out.
 * Longer flows are split into steps by queuing a server_ request name, with results parked in game
 * fields such as airSupport_success or airsupport_successes between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;

namespace Precinct
{
    /// <summary>
    /// Keeps no game data between calls except the random generator. Each call reads and writes the
    /// GameState it is given, so decisions below depend on what that state held when the request
    /// arrived, plus any deck changes and direct field writes made earlier in the same call, but
    /// not on events that were only queued.
    /// </summary>
    public class Precinct_DoIt : DoIt
	{
		/// <summary>
		/// Serves every die roll, where Next(1, 7) gives 1 to 6, and every random pick of an event
		/// location, where Next(n) gives 0 to n-1. A new instance is seeded on construction, so
		/// rolls cannot be replayed from the game state alone.
		/// </summary>
		System.Random rng;
        public Precinct_DoIt()
		{
			rng = new System.Random();
		}


        /// <summary>
        /// Splits the request on single backslashes: the first part names the action and the rest
        /// are its arguments, so "MOVE_TO_ESCORT\luna\2" gives the action MOVE_TO_ESCORT, the
        /// destination luna and the count 2. The handler queues events, and _ProcessOutput then
        /// returns everything before the first wait marker. A request with the wrong part count, a
        /// number that won't parse or an unknown name queues nothing, yet the call still returns
        /// any events left releasable from earlier calls. Only the CHAT case uses player.
        /// </summary>
        override public List<string> JustDoIt(string team, int player, string request, GameState state)
        {
            // An argument that itself contains a backslash splits into extra parts, so it fails
            // the part-count checks below and the request queues nothing.
            string[] requestParts = request.Split('\\');
            // Each case checks the part count before calling its handler, and numeric arguments
            // must pass Int32.TryParse; a request that fails either check falls through to
            // _ProcessOutput with nothing added.
            switch (requestParts[0])
            {
                case "CHAT":
                    // The chat text is the second part; the sender label is built later from
                    // player, not taken from the text.
                    if (requestParts.Length == 2) { _Chat(state, requestParts[1], player); }
                    break;

                case "UPDATE_USER_CONTROL":
                    // The single argument is itself a '#'-separated list of name,value pairs,
                    // which _UpdateUserControl unpacks into one event per pair.
                    if (requestParts.Length == 2) { _UpdateUserControl(state, requestParts[1]); }
                    break;

                case "MOVE":
                    // MOVE and SUPPORT_MOVE carry only a destination; the escort forms below also
                    // carry a move count.
                    if (requestParts.Length == 2) { _Move(state, requestParts[1]); }
                    break;

                case "SUPPORT_MOVE":
                    if (requestParts.Length == 2) { _SupportMove(state, requestParts[1]); }
                    break;

                case "MOVE_TO_ESCORT":
                    // Escort moves take a destination and a move count; if the count is not an
                    // integer the whole request is dropped, so "MOVE_TO_ESCORT\luna\x" queues
                    // nothing.
                    if (requestParts.Length == 3)
                    {
                        int movesUsed;
                        if (Int32.TryParse(requestParts[2], out movesUsed)) { _MoveToEscort(state, requestParts[1], movesUsed); }
                    }
                    break;

                case "ESCORT_TO":
                    if (requestParts.Length == 3)
                    {
                        int movesUsed2;
                        if (Int32.TryParse(requestParts[2], out movesUsed2)) { _EscortTo(state, requestParts[1], movesUsed2); }
                    }
                    break;

                // The SUPPORT_ forms move the support vehicle and skip the donut and fast-response
                // payment that the player forms compute.
                case "SUPPORT_MOVE_TO_ESCORT":
                    if (requestParts.Length == 3)
                    {
                        int movesUsed3;
                        if (Int32.TryParse(requestParts[2], out movesUsed3)) { _SupportMoveToEscort(state, requestParts[1], movesUsed3); }
                    }
                    break;

                case "SUPPORT_ESCORT_TO":
                    if (requestParts.Length == 3)
                    {
                        int movesUsed4;
                        if (Int32.TryParse(requestParts[2], out movesUsed4)) { _SupportEscortTo(state, requestParts[1], movesUsed4); }
                    }
                    break;

                case "COORDINATE":
                    // COORDINATE names another player and a destination; that named player is
                    // moved, not the current one.
                    if (requestParts.Length == 3) { _Coordinate(state, requestParts[1], requestParts[2]); }
                    break;

                case "CHANGECAR":
                    // Takes no argument; the new car type is worked out from the current one in
                    // _ChangeCar.
                    if (requestParts.Length == 1) { _ChangeCar(state); }
                    break;

                case "DRAW_EXTRA_CARD":
                    // Queues USER_ACTION_TAKEN, then the draw, which ends with ACTION_COMPLETE
                    // because completeAction is true, then SET_ACTION_TAKEN\extracard. With the
                    // organized skill the draw adds a wait marker, so both closing events stay
                    // held until the discard choice completes.
                    if (requestParts.Length == 1)
                    {
                        _AddForProcessing(state, "USER_ACTION_TAKEN");
                        _DrawPoliceCard(state, true, false, "extracard");
                        _AddForProcessing(state, "SET_ACTION_TAKEN\\extracard");
                    }
                    break;

                case "UPGRADECOP":
                    // The skill name is passed through as given; nothing here compares it with the
                    // player's skills.
                    if (requestParts.Length == 2) { _Upgrade(state, requestParts[1]); }
                    break;

                case "COMMIT_DONUT":
                    if (requestParts.Length == 1) { _CommitDonut(state); }
                    break;

                case "UNCOMMIT_DONUT":
                    if (requestParts.Length == 1) { _UncommitDonut(state); }
                    break;

                case "END_ACTION":
                    // END_ACTION and server_END_ACTION both run _EndAction, so a player request
                    // and a queued server step close an action the same way.
                    if (requestParts.Length == 1) { _EndAction(state); }
                    break;

                // An emergency runs in steps: PREPARE sets the phase and target, DO rolls the
                // dice, CANCEL backs out, while CONNECTED resolves a target at once without any
                // roll.
                case "DO_EMERGENCY":
                    if (requestParts.Length == 1) { _DoEmergency(state); }
                    break;

                case "PREPARE_EMERGENCY":
                    if (requestParts.Length == 2)
                    {
                        int e1;
                        if (Int32.TryParse(requestParts[1], out e1)) { _PrepareEmergency(state, e1); }
                    }
                    break;

                case "CONNECTED":
                    if (requestParts.Length == 2)
                    {
                        int e1;
                        if (Int32.TryParse(requestParts[1], out e1)) { _Connected(state, e1); }
                    }
                    break;

                case "CANCEL_EMERGENCY":
                    if (requestParts.Length == 1) { _CancelEmergency(state); }
                    break;

                // Punk busts follow the same pattern: PREPARE picks a hood, DO rolls the arrests
                // and CANCEL returns to the action phase.
                case "DO_BUSTPUNKS":
                    if (requestParts.Length == 1) { _DoBustPunks(state); }
                    break;

                case "PREPARE_BUSTPUNKS":
                    if (requestParts.Length == 2)
                    {
                        int e1;
                        if (Int32.TryParse(requestParts[1], out e1)) { _PrepareBustPunks(state, e1); }
                    }
                    break;

                case "CANCEL_BUSTPUNKS":
                    if (requestParts.Length == 1) { _CancelBustPunks(state); }
                    break;

                // PREPARE_INVESTIGATE takes the clue deck name; _PrepareInvestigate accepts only
                // four names and ignores any other.
                case "DO_INVESTIGATE":
                    if (requestParts.Length == 1) { _DoInvestigate(state); }
                    break;

                case "PREPARE_INVESTIGATE":
                    if (requestParts.Length == 2) { _PrepareInvestigate(state, requestParts[1]); }
                    break;

                case "CANCEL_INVESTIGATE":
                    if (requestParts.Length == 1) { _CancelInvestigate(state); }
                    break;

                case "COMMIT_SWAT_TEAM":
                    if (requestParts.Length == 1) { _CommitSwatTeam(state); }
                    break;

                case "UNCOMMIT_SWAT_TEAM":
                    if (requestParts.Length == 1) { _UncommitSwatTeam(state); }
                    break;

                case "REQUEST_ASSISTANCE_CARD":
                    // Both the player ID and the hand index are passed on as text, unparsed,
                    // inside the queued event.
                    if (requestParts.Length == 3) { _RequestAssistanceCard(state, requestParts[1], requestParts[2]); }
                    break;

                case "UNCOMMIT_ASSISTANCE_CARD":
                    if (requestParts.Length == 3) { _UncommitAssistanceCard(state, requestParts[1], requestParts[2]); }
                    break;

                case "DISCARD_FROM_HAND":
                    // The argument is a police card index, looked up in the static policeCards
                    // table by _DiscardFromHand.
                    if (requestParts.Length == 2)
                    {
                        int e1;
                        if (Int32.TryParse(requestParts[1], out e1)) { _DiscardFromHand(state, e1); }
                    }
                    break;

                case "CHOOSE_REWARD_A":
                    // A and B pick between the target emergency's reward and alternateReward
                    // lists.
                    if (requestParts.Length == 1) { _ChooseReward(state, true); }
                    break;

                case "CHOOSE_REWARD_B":
                    if (requestParts.Length == 1) { _ChooseReward(state, false); }
                    break;

                case "LEAVE_EVENT":
                    if (requestParts.Length == 1) { _LeaveEvent(state); }
                    break;

                case "BURY_EVENT":
                    if (requestParts.Length == 1) { _BuryEvent(state); }
                    break;

                case "CHOICE_INTUITION_BURY":
                    // Answers the intuition prompt raised in _DrawEventCard: bury the peeked event
                    // card or leave it on top.
                    if (requestParts.Length == 1) { _Choice_Intuition_Bury(state); }
                    break;

                case "CHOICE_INTUITION_LEAVE":
                    if (requestParts.Length == 1) { _Choice_Intuition_Leave(state); }
                    break;

                case "CHOICE_INSIGHTFUL_BURYA":
                    // Answers the insightful prompt from _ChooseCircumstance: BURYA buries the
                    // first of the two peeked circumstance cards, BURYB the second.
                    if (requestParts.Length == 1) { _Choice_Insightful_Bury(state, true); }
                    break;

                case "CHOICE_INSIGHTFUL_BURYB":
                    if (requestParts.Length == 1) { _Choice_Insightful_Bury(state, false); }
                    break;

                case "CHOOSE_PEEK_DECK":
                    // Picks which clue deck to peek at after _Clue2 raised the
                    // chooseInvestigationDeck phase.
                    if (requestParts.Length == 2) { _ChoosePeekDeck(state, requestParts[1]); }
                    break;

                case "CANCEL_PEEK_DECK":
                    if (requestParts.Length == 1) { _CancelPeekDeck(state); }
                    break;

                case "CHOOSE_POLICE":
                    // Police selection takes a player ID and a police ID; UNCHOOSE takes only the
                    // player ID.
                    if (requestParts.Length == 3) { _ChoosePolice(state, requestParts[1], requestParts[2]); }
                    break;

                case "UNCHOOSE_POLICE":
                    if (requestParts.Length == 2) { _UnchoosePolice(state, requestParts[1]); }
                    break;

                case "TRANSFER":
                    // The payment method "4POLICE" pays with four police cards; any other value
                    // pays with one donut plus one card.
                    if (requestParts.Length == 2) { _Transfer(state, requestParts[1]); }
                    break;

                case "BEGIN_GAME":
                    // BEGIN_GAME, the reshuffle answers, the surveillance answers and most choice
                    // answers below skip the part-count check, so extra parts after the name are
                    // ignored for them.
                    _BeginGame(state);
                    break;
                    
                case "PLAY_POLICE_CARD":
                    if (requestParts.Length == 2)
                    {
                        int e1;
                        if (Int32.TryParse(requestParts[1], out e1)) { _PlayPoliceCard(state, e1); }
                    }
                    break;

                case "ALLOCATE_RESOURCE":
                    // The card index comes first and the receiving player ID second.
                    if (requestParts.Length == 3)
                    {
                        int e1;
                        if (Int32.TryParse(requestParts[1], out e1)) { _AllocateResource(state, e1, requestParts[2]); }
                    }
                    break;

                case "ALLOCATE_DONUT":
                    if (requestParts.Length == 2) { _AllocateDonut(state, requestParts[1]); }
                    break;

                case "CHOOSE_PERSPECTIVE_DECK":
                    // Names the clue deck a perspective card looks into; cancel returns to the
                    // phase stored when the card was played.
                    if (requestParts.Length == 2) { _ChoosePerspectiveDeck(state, requestParts[1]); }
                    break;

                case "CANCEL_PERSPECTIVE_DECK":
                    if (requestParts.Length == 1) { _CancelPerspectiveDeck(state); }
                    break;

                case "RESHUFFLE_PERSPECTIVE_DECK_YES":
                    _ReshufflePerspectiveDeckYes(state);
                    break;

                case "RESHUFFLE_PERSPECTIVE_DECK_NO":
                    _ReshufflePerspectiveDeckNo(state);
                    break;

                case "CHOOSE_REQUEST_ASSISTANCE_PLAYER":
                    // Players are added or removed one at a time; COMPLETE moves them all and
                    // CANCEL leaves them in place.
                    if (requestParts.Length == 2) { _ChooseRequestAssistancePlayer(state, requestParts[1]); }
                    break;

                case "UNCHOOSE_REQUEST_ASSISTANCE_PLAYER":
                    if (requestParts.Length == 2) { _UnchooseRequestAssistancePlayer(state, requestParts[1]); }
                    break;

                case "COMPLETE_REQUEST_ASSISTANCE":
                    if (requestParts.Length == 1) { _CompleteRequestAssistance(state); }
                    break;

                case "CANCEL_REQUEST_ASSISTANCE":
                    if (requestParts.Length == 1) { _CancelRequestAssistance(state); }
                    break;

                case "ALLOCATE_OFFICER":
                    // The officer index must parse as an integer; the location name is passed on
                    // as given.
                    if (requestParts.Length == 3)
                    {
                        int e1;
                        if (Int32.TryParse(requestParts[1], out e1)) { _AllocateOfficer(state, e1, requestParts[2]); }
                    }
                    break;

                case "CANCEL_OFFICER_ASSISTANCE":
                    if (requestParts.Length == 1) { _CancelOfficerAssistance(state); }
                    break;

                case "OFFICER_ASSISTANCE_COMPLETE":
                    if (requestParts.Length == 1) { _OfficerAssistanceComplete(state); }
                    break;

                case "SURVEILLANCE_BURYA":
                    // Answers the surveillance peek made by _Card_Surveillance.
                    _SurveillanceBuryA(state);
                    break;

                case "SURVEILLANCE_BURYB":
                    _SurveillanceBuryB(state);
                    break;

                case "COMMIT_REDIRECT_TRAFFIC":
                    // These variables sit at switch-section level, and all sections share one
                    // scope in C#, so each case needs its own name; the earlier cases declare e1
                    // inside a braced if block, so they can reuse it.
                    int rri;
                    if (requestParts.Length == 2 && Int32.TryParse(requestParts[1], out rri)) { _CommitRedirectTraffic(state, rri); }
                    break;

                case "UNCOMMIT_REDIRECT_TRAFFIC":
                    int urti;
                    if (requestParts.Length == 2 && Int32.TryParse(requestParts[1], out urti)) { _UncommitRedirectTraffic(state, urti); }
                    break;

                case "COMMIT_OFFICER_TO_BUST":
                    int oob;
                    if (requestParts.Length == 2 && Int32.TryParse(requestParts[1], out oob)) { _CommitOfficerToBust(state, oob); }
                    break;

                case "UNCOMMIT_OFFICER_TO_BUST":
                    int uoob;
                    if (requestParts.Length == 2 && Int32.TryParse(requestParts[1], out uoob)) { _UncommitOfficerToBust(state, uoob); }
                    break;

                case "CRIME_WAVE_CHOOSE_HOOD":
                    int cwch;
                    if (requestParts.Length == 2 && Int32.TryParse(requestParts[1], out cwch)) { _CrimeWaveChooseHood(state, cwch); }
                    break;

                case "COMMIT_FAST_RESPONSE":
                    int fri;
                    if (requestParts.Length == 2 && Int32.TryParse(requestParts[1], out fri)) { _CommitFastResponse(state, fri); }
                    break;

                case "UNCOMMIT_FAST_RESPONSE":
                    int urfi;
                    if (requestParts.Length == 2 && Int32.TryParse(requestParts[1], out urfi)) { _UncommitFastReponse(state, urfi); }
                    break;

                case "AIR_SUPPORT_DONT_STOP_EXPLOSION":
                    // Answers the air-support prompt raised when a gas leak rolls a 6; the STOP
                    // form names the police card spent.
                    _AirSupportDontStopExplosion(state);
                    break;

                case "AIR_SUPPORT_STOP_EXPLOSION":
                    int aecci;
                    if (requestParts.Length == 2 && Int32.TryParse(requestParts[1], out aecci)) { _AirSupportStopExplosion(state, aecci); }
                    break;

                case "CHOICE_RESOURCEFUL_PUNKS":
                    // Answers the resourceful prompt from _DrawEventCard: place two punks, or let
                    // the event draw go ahead.
                    _Choice_Resourceful_Punks(state);
                    break;

                case "CHOICE_RESOURCEFUL_EVENT":
                    _Choice_Resourceful_Event(state);
                    break;

                case "CHOICE_THOROUGH_SHUFFLE":
                    // Answers the thorough prompt after an investigation that left the clue deck
                    // unfinished.
                    _Choice_Thorough_Shuffle(state);
                    break;

                case "CHOICE_THOROUGH_DONTSHUFFLE":
                    _Choice_Thorough_DontShuffle(state);
                    break;

                case "CHOICE_RUGGED_AVOIDHOSPITAL":
                    // Answers the rugged prompt raised when a rugged player with cards in hand
                    // would be injured.
                    _Choice_Rugged_AvoidHospital(state);
                    break;

                case "CHOICE_RUGGED_GOTOHOSPITAL":
                    _Choice_Rugged_GoToHospital(state);
                    break;

                case "CHOICE_CITYKNOWLEDGE_NOREROLL":
                    // Answers the city knowledge prompt after punks were placed; REROLL names the
                    // hood whose punk moves.
                    _Choice_CityKnowledge_NoReroll(state);
                    break;

                case "CHOICE_CITYKNOWLEDGE_REROLL":
                    if (requestParts.Length == 2)
                    {
                        int hood;
                        if (Int32.TryParse(requestParts[1], out hood)) { _Choice_CityKnowledge_Reroll(state, hood); }
                    }
                    break;

                case "CHOICE_COMMITTED_CANCELEVENT":
                    // Answers the committed prompt, which previewed the next event card.
                    _Choice_Committed_CancelEvent(state);
                    break;

                case "CHOICE_COMMITTED_ALLOWEVENT":
                    _Choice_Committed_AllowEvent(state);
                    break;

                case "DONT_AIR_SUPPORT_PUNK_PLACEMENT_REROLL":
                    // A reroll request carries the air support card index and a pattern string
                    // naming which recent placements, 1 to 3, to roll again.
                    _AirSupport_DontPunkPlacementReroll(state);
                    break;

                case "DO_AIR_SUPPORT_PUNK_PLACEMENT_REROLL":
                    if (requestParts.Length == 3)
                    {
                        int ci;
                        if (Int32.TryParse(requestParts[1], out ci)) { _AirSupport_DoPunkPlacementReroll(state, ci, requestParts[2]); }
                    }
                    break;

                case "DONT_AIR_SUPPORT_BUST_PUNKS":
                    // Declining lets the bust finish; accepting names the air support card that
                    // pays for up to three rerolls.
                    _AirSupport_DontBustPunks(state);
                    break;

                case "AIR_SUPPORT_BUST_PUNKS":
                    if (requestParts.Length == 2)
                    {
                        int ci;
                        if (Int32.TryParse(requestParts[1], out ci)) { _AirSupport_DoBustPunks(state, ci); }
                    }
                    break;

                case "DONT_AIR_SUPPORT_EMERGENCY":
                    // Declining lets the failed emergency finish; accepting names the air support
                    // card that pays for up to three rerolls.
                    _AirSupport_DontEmergency(state);
                    break;

                case "AIR_SUPPORT_EMERGENCY":
                    if (requestParts.Length == 2)
                    {
                        int ci;
                        if (Int32.TryParse(requestParts[1], out ci)) { _AirSupport_DoEmergency(state, ci); }
                    }
                    break;

                case "OVERBURDENED_REMOVE_OFFICER":
                    // The overburdened special lets the player remove officers one by one or add
                    // punks instead.
                    if (requestParts.Length == 2)
                    {
                        int oi;
                        if (Int32.TryParse(requestParts[1], out oi)) { _OverburdenedRemoveOfficer(state, oi); }
                    }
                    break;

                case "OVERBURDENED_CHOICE_OFFICERS":
                    _OverburdenedChoiceOfficers(state);
                    break;

                case "OVERBURDENED_CHOICE_PUNKS":
                    _OverburdenedChoiceAddPunks(state);
                    break;

                case "PITH_CHOICE_ADD":
                    // Answers the problems-in-the-hood prompt: add three punks or shrink the punk
                    // supply by one.
                    _ProblemsInTheHoodChooseAdd(state);
                    break;

                case "PITH_CHOICE_REMOVE":
                    _ProblemsInTheHoodChooseRemove(state);
                    break;

                case "OPTIONAL_TRAINING_CHOOSE_PLAYER":
                    // Players are toggled in and out of training; COMPLETE then moves and rewards
                    // all chosen players at once.
                    if (requestParts.Length == 2) { _OptionalTrainingChoosePlayer(state, requestParts[1]); }
                    break;

                case "OPTIONAL_TRAINING_UNCHOOSE_PLAYER":
                    if (requestParts.Length == 2) { _OptionalTrainingUnchoosePlayer(state, requestParts[1]); }
                    break;

                case "OPTIONAL_TRAINING_COMPLETE":
                    _OptionalTrainingComplete(state);
                    break;

                case "DEDICATED_OFFICER":
                    // The officer index must parse; the NONE form passes -1, which
                    // _DedicatedOfficerChosen treats as no officer.
                    if (requestParts.Length == 2)
                    {
                        int m;
                        if (Int32.TryParse(requestParts[1], out m)) { _DedicatedOfficerChosen(state, m, true); }
                    }
                    break;

                case "DEDICATED_OFFICER_NONE":
                    _DedicatedOfficerChosen(state, -1, false);
                    break;

                case "OFFICER_DOWN":
                    // Both parts must parse: the first is the officer index, the second the hood
                    // number the officer falls in.
                    if (requestParts.Length == 3)
                    {
                        int m, m2;
                        if (Int32.TryParse(requestParts[1], out m) && Int32.TryParse(requestParts[2], out m2)) { _OfficerDownChoice(state, m, m2); }
                    }
                    break;

                case "BUST_SPECIAL_RIOT":
                    // Each form targets one ongoing special with the bust phase instead of a hood.
                    _BustSpecial(state, "RIOT");
                    break;

                case "BUST_SPECIAL_AMOK":
                    _BustSpecial(state, "AMOK");
                    break;

                case "BUST_SPECIAL_JAILBREAK":
                    _BustSpecial(state, "JAILBREAK");
                    break;

                case "PREPARE_HANDLE_CAR_THEFT":
                    // PREPARE only switches the phase; HANDLE needs the index of the police card
                    // spent.
                    _PrepareHandleCarTheft(state);
                    break;

                case "HANDLE_CAR_THEFT":
                    if (requestParts.Length == 2)
                    {
                        int m;
                        if (Int32.TryParse(requestParts[1], out m)) { _HandleCarTheft(state, m); }
                    }
                    break;

                case "CANCEL_HANDLE_CAR_THEFT":
                    _CancelHandleCarTheft(state);
                    break;


                case "AIR_SUPPORT_REROLL_DEDICATED_OFFICER":
                    // Rerolling names the air support card spent; declining ends the dedicated
                    // officer special.
                    if (requestParts.Length == 2)
                    {
                        int m;
                        if (Int32.TryParse(requestParts[1], out m)) { _DedicatedAirSupportReroll(state, m); }
                    }
                    break;

                case "AIR_SUPPORT_DONT_REROLL_DEDICATED_OFFICER":
                    _DedicatedAirSupportDontReroll(state);
                    break;

                //Internal processes ////////////////////////////
                case "server_DRAW_EVENT":
                    // The server_ names below are the same step names that handlers in this class
                    // queue; when one comes back as a request, the next part of a split flow runs.
                    _DrawEventCard(state);
                    break;

                case "server_TEST_FOR_GANGS":
                    _TestForGangs(state);
                    break;

                case "server_END_ACTION":
                    _EndAction(state);
                    break;

                case "server_CHECK_HAND_LIMIT":
                    _CheckHandLimit(state);
                    break;

                case "server_NEW_TURN":
                    _NewTurn(state);
                    break;

                case "server_SECOND_HALF_OF_BUST_PUNKS":
                    _ServerSecondHalfOfBustPunks(state);
                    break;

                case "server_SECOND_HALF_OF_EMERGENCY":
                    _ServerSecondHalfOfEmergency(state);
                    break;

                case "server_CHECK_FOR_EMERGENCY_AIR_SUPPORT":
                    _Server_CheckForEmergencyAirSupport(state);
                    break;

                case "server_CHECK_FOR_BUSTPUNKS_AIR_SUPPORT":
                    _Server_CheckForBustPunksAirSupport(state);
                    break;

                case "server_CHECK_FOR_REROLLPUNKS_AIR_SUPPORT":
                    _Server_CheckForRerollPunksAirSupport(state);
                    break;

                case "server_TEST_FOR_GAS_LEAK_SOLVED":
                    _Server_TestForGasLeakSolved(state);
                    break;

                case "server_SECOND_HALF_OF_DRAW_EVENT":
                    _SecondHalfOfDrawEvent(state);
                    break;

                case "server_CHECK_DEDICATED_OFFICER_AIR_SUPPORT":
                    _Server_CheckDedicatedOfficerAirSupport(state);
                    break;

                case "server_REDO_DEDICATED_OFFICER":
                    _Server_RedoDedicatedOfficer(state);
                    break;

                case "server_TEST_FOR_CRIME_GAME_OVER":
                    _Server_TestForCrimeGameOver(state);
                    break;

            }

            // Runs for every request, even one that queued nothing, so events released by an
            // earlier <COMPLETE> still go out.
            return _ProcessOutput(state);
        }

        /// <summary>
        /// Pays for an escort move and then moves the current player. Each committed donut adds 1
        /// and each committed fast response card adds 2 to the cost, which is queued as a negative
        /// USE_MOVES ahead of the move. With 1 donut and one fast response card the cost is 3, so
        /// the events read USE_MOVES\-3, MOVE_AND_CONTINUE, then USE_MOVES with the client's count.
        /// </summary>
        private void _MoveToEscort(
            GameState state,
            string dest,
            int movesUsed)
        {
            Row game = ((Query)state.state["game"]).First();
            int cost = 0;
            int committedDonuts = (int)game.Get<Number>("committedDonuts");
            if (committedDonuts > 0)
            {
                _AddForProcessing(state, "USE_UP_COMMITTED_DONUTS\\" + committedDonuts);
                cost += committedDonuts;
            }

            // Every committed fast response card is both discarded and uncommitted by index, and
            // each adds 2 to the cost.
            List<Row> FRs = (List<Row>)game.Get<Group<Row>>("committedFastResponseCards");
            foreach (Row card in FRs)
            {
                _AddForProcessing(state, "DISCARD_POLICECARD\\" + (int)card.Get<Number>("index"));
                _AddForProcessing(state, "UNCOMMIT_FAST_RESPONSE_CARD\\" + (int)card.Get<Number>("index"));
                cost += 2;
            }

            _AddForProcessing(state, "USE_MOVES\\" + (-cost));
            // The player ID is read again from the game row; MOVE_AND_CONTINUE carries both the
            // mover and the destination.
            _AddForProcessing(state, "MOVE_AND_CONTINUE\\" + (string)((Query)state.state["game"]).First().Get<Row>("currentPlayer").Get<Text>("playerID") + "\\" + dest);
            _AddForProcessing(state, "USE_MOVES\\" + movesUsed);
            // Queued after the move events, so the gas leak test follows them in the output and
            // can count the mover on the leak street.
            _AddForProcessing(state, "server_TEST_FOR_GAS_LEAK_SOLVED");
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Moves the support vehicle for an escort with no donut or fast-response payment; only the
        /// move and the move count are queued.
        /// </summary>
        private void _SupportMoveToEscort(
            GameState state,
            string dest,
            int movesUsed)
        {
            Row game = ((Query)state.state["game"]).First();
            _AddForProcessing(state, "SUPPORT_MOVE_AND_CONTINUE\\" + dest);
            _AddForProcessing(state, "USE_SUPPORT_MOVES\\" + movesUsed);
            _AddForProcessing(state, "server_TEST_FOR_GAS_LEAK_SOLVED");
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Same payment and move as _MoveToEscort, plus ESCORT_TO for the escorted special.
        /// Arriving at luna completes the escort: the cleanup and the lifting of the police-draw
        /// block from _EscortVan are queued, and the escortVan event card goes straight onto the
        /// event discard pile.
        /// </summary>
        private void _EscortTo(
            GameState state,
            string dest,
            int movesUsed)
        {
            Row game = ((Query)state.state["game"]).First();
            int cost = 0;
            int committedDonuts = (int)game.Get<Number>("committedDonuts");
            if (committedDonuts > 0)
            {
                _AddForProcessing(state, "USE_UP_COMMITTED_DONUTS\\" + committedDonuts);
                cost += committedDonuts;
            }

            List<Row> FRs = (List<Row>)game.Get<Group<Row>>("committedFastResponseCards");
            foreach (Row card in FRs)
            {
                _AddForProcessing(state, "DISCARD_POLICECARD\\" + (int)card.Get<Number>("index"));
                _AddForProcessing(state, "UNCOMMIT_FAST_RESPONSE_CARD\\" + (int)card.Get<Number>("index"));
                cost += 2;
            }

            _AddForProcessing(state, "USE_MOVES\\" + (-cost));
            _AddForProcessing(state, "MOVE_AND_CONTINUE\\" + (string)((Query)state.state["game"]).First().Get<Row>("currentPlayer").Get<Text>("playerID") + "\\" + dest);
            _AddForProcessing(state, "USE_MOVES\\" + movesUsed);
            _AddForProcessing(state, "ESCORT_TO\\" + dest);
            _AddForProcessing(state, "server_TEST_FOR_GAS_LEAK_SOLVED");
            // Only the exact destination luna finishes the escort; any other destination leaves
            // the special running.
            if (dest == "luna")
            {
                _AddForProcessing(state, "ESCORTVAN_COMPLETE");
                _AddForProcessing(state, "CLEANUP_SPECIAL\\ESCORTVAN");
                _AddForProcessing(state, "REMOVE_SPECIAL_PREVENT_POLICE_DRAW\\escortVan");
                // The event card is found by its special name in static data and discarded at
                // once, unlike the cleanup events, which are only queued.
                ServerDeck.Discard(
                    "eventDeck",
                    ((Query)state.staticData.data["eventCards"]).Where("special", "escortVan").First(),
                    state.state);
            }
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Support-vehicle version of _EscortTo with no payment. Reaching luna queues the same
        /// cleanup and discards the escortVan card.
        /// </summary>
        private void _SupportEscortTo(
            GameState state,
            string dest,
            int movesUsed)
        {
            Row game = ((Query)state.state["game"]).First();
            _AddForProcessing(state, "SUPPORT_MOVE_AND_CONTINUE\\" + dest);
            _AddForProcessing(state, "USE_SUPPORT_MOVES\\" + movesUsed);
            _AddForProcessing(state, "ESCORT_TO\\" + dest);
            _AddForProcessing(state, "server_TEST_FOR_GAS_LEAK_SOLVED");
            if (dest == "luna")
            {
                _AddForProcessing(state, "CLEANUP_SPECIAL\\ESCORTVAN");
                _AddForProcessing(state, "REMOVE_SPECIAL_PREVENT_POLICE_DRAW\\escortVan");
                ServerDeck.Discard(
                    "eventDeck",
                    ((Query)state.staticData.data["eventCards"]).Where("special", "escortVan").First(),
                    state.state);
            }
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Moves the current player, pays with committed donuts, discards committed fast response
        /// cards, then decides whether the action continues. The phase choice compares dest with
        /// the player's street as stored now, before the queued MOVE takes effect.
        /// </summary>
        private void _Move(
            GameState state,
            string dest)
        {
            _AddForProcessing(state, "MOVE\\" + (string)((Query)state.state["game"]).First().Get<Row>("currentPlayer").Get<Text>("playerID") + "\\" + dest);
            _AddForProcessing(state, "server_TEST_FOR_GAS_LEAK_SOLVED");

            Row game = ((Query)state.state["game"]).First();
            // All committed donuts are used up in one event; zero committed queues nothing.
            int committedDonuts = (int)game.Get<Number>("committedDonuts");
            if (committedDonuts > 0)
            {
                _AddForProcessing(state, "USE_UP_COMMITTED_DONUTS\\" + committedDonuts);
            }

            //Discard FRs
            List<Row> FRs = (List<Row>)game.Get<Group<Row>>("committedFastResponseCards");
            foreach (Row card in FRs)
            {
                // Only DISCARD_POLICECARD is queued for each card here, one per committed card.
                _AddForProcessing(state, "DISCARD_POLICECARD\\" + (int)card.Get<Number>("index"));
            }

            //  Continue action if player wants to double move/use supportvehicle
            if ((Value)dest == (Value)game.Get<Row>("currentPlayer").Get<Row>("street").Get<Text>("name"))
            {
                // The destination equals the street the player already stands on, e.g. colfax1 to
                // colfax1, so the action phase continues.
                _AddForProcessing(state, "PHASE\\action");
            }
            else
            {
                // A support vehicle that has not moved yet leaves one more move, so the action is
                // completed; otherwise the player returns to the action phase.
                if (game.Get<Row>("supportVehicle") != null
                    && (bool)game.Get<Bool>("supportVehicleMoved") == false)
                {
                    _AddForProcessing(state, "ACTION_COMPLETE");
                }
                else
                {
                    _AddForProcessing(state, "PHASE\\action");
                }
            }
        }

        /// <summary>
        /// Moves the support vehicle, then checks playerMoved: if the player has already moved, the
        /// turn goes back to the action phase; otherwise ACTION_COMPLETE lets the player still
        /// move.
        /// </summary>
        private void _SupportMove(
            GameState state,
            string dest)
        {
            _AddForProcessing(state, "SUPPORT_MOVE\\" + dest);
            _AddForProcessing(state, "server_TEST_FOR_GAS_LEAK_SOLVED");
            Row game = ((Query)state.state["game"]).First();
            if ((bool)game.Get<Bool>("playerMoved"))
            {
                _AddForProcessing(state, "PHASE\\action");
            }
            else
            {
                _AddForProcessing(state, "ACTION_COMPLETE");
            }

        }

        /// <summary>
        /// Moves the named target player rather than the current one, marks the coordinator as used
        /// and completes the action. No payment and no move count are queued.
        /// </summary>
        private void _Coordinate(
            GameState state,
            string target,
            string dest)
        {
            _AddForProcessing(state, "MOVE_AND_CONTINUE\\" + target + "\\" + dest);
            _AddForProcessing(state, "server_TEST_FOR_GAS_LEAK_SOLVED");
            _AddForProcessing(state, "COORDINATOR_USED");
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Commits one donut; the count limit is left to whatever handles COMMIT_DONUT.
        /// </summary>
        private void _CommitDonut(
            GameState state)
        {
            _AddForProcessing(state, "COMMIT_DONUT");
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Releases one committed donut; pairs with _CommitDonut.
        /// </summary>
        private void _UncommitDonut(
            GameState state)
        {
            _AddForProcessing(state, "UNCOMMIT_DONUT");
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Commits a fast response card by index; the payment happens later in _MoveToEscort or
        /// _EscortTo, which reads committedFastResponseCards.
        /// </summary>
        private void _CommitFastResponse(
            GameState state,
            int cardIndex)
        {
            _AddForProcessing(state, "COMMIT_FAST_RESPONSE_CARD\\" + cardIndex);
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Reverses _CommitFastResponse for one card index.
        /// </summary>
        private void _UncommitFastReponse(
            GameState state,
            int cardIndex)
        {
            _AddForProcessing(state, "UNCOMMIT_FAST_RESPONSE_CARD\\" + cardIndex);
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Commits a redirect traffic card; _SecondHalfOfEmergency discards every committed one
        /// once the emergency ends.
        /// </summary>
        private void _CommitRedirectTraffic(
            GameState state,
            int cardIndex)
        {
            _AddForProcessing(state, "COMMIT_REDIRECT_TRAFFIC_CARD\\" + cardIndex);
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Reverses _CommitRedirectTraffic for one card index.
        /// </summary>
        private void _UncommitRedirectTraffic(
            GameState state,
            int cardIndex)
        {
            _AddForProcessing(state, "UNCOMMIT_REDIRECT_TRAFFIC_CARD\\" + cardIndex);
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Commits an officer to a bust; _SecondHalfOfBustPunks later moves every committed officer
        /// to holding.
        /// </summary>
        private void _CommitOfficerToBust(
            GameState state,
            int cardIndex)
        {
            _AddForProcessing(state, "COMMIT_OFFICER_TO_BUST\\" + cardIndex);
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Reverses _CommitOfficerToBust for one index.
        /// </summary>
        private void _UncommitOfficerToBust(
            GameState state,
            int cardIndex)
        {
            _AddForProcessing(state, "UNCOMMIT_OFFICER_TO_BUST\\" + cardIndex);
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Toggles the current player's car: "marked" becomes unmarked, and any other value,
        /// including unmarked, becomes marked.
        /// </summary>
        private void _ChangeCar(
            GameState state)
        {
            Row player = ((Query)state.state["game"]).First().Get<Row>("currentPlayer");
            if ((Value)player.Get<Text>("car") == "marked")
            {
                _AddForProcessing(state, "CHANGECAR\\" + (string)player.Get<Text>("playerID") + "\\unmarked");
            }
            else
            {
                _AddForProcessing(state, "CHANGECAR\\" + (string)player.Get<Text>("playerID") + "\\marked");
            }
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Queues an upgrade of the named skill for the current player and completes the action.
        /// </summary>
        private void _Upgrade(
            GameState state,
            string skill)
        {
            Row player = ((Query)state.state["game"]).First().Get<Row>("currentPlayer");
            _AddForProcessing(state, "UPGRADE\\" + (string)player.Get<Text>("playerID") + "\\" + skill);
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Gives the current player police cards, or NO_CARD_DRAWN when
        /// Helpers.CanPoliceCardsBeDrawn refuses. completeAction adds ACTION_COMPLETE at the end;
        /// reason is copied onto each GIVE_POLICE_CARD. With asUserInput true each event goes just
        /// before the first wait marker instead of at the end of the queue, which is how a draw
        /// made during a choice gets out ahead of the held events. The organized skill draws two
        /// cards and forces one discard.
        /// </summary>
        private void _DrawPoliceCard(
            GameState state,
            bool completeAction,
            bool asUserInput,
            string reason)
        {
            if (!Helpers.CanPoliceCardsBeDrawn(state))
            {
                _AddForProcessing(state, "NO_CARD_DRAWN");
                _AddForProcessing(state, "ACTION_COMPLETE");
            }
            else
            {
                int cardsToDraw = 1;
                bool discardOne = false;
                List<Text> skills = (List<Text>)((Query)state.state["game"]).First().Get<Row>("currentPlayer").Get<Group<Text>>("skills");
                // With organized, two cards are drawn and FORCE_DISCARD\1 follows, so the player
                // keeps one of the two; CLEAR_FRESH_POLICE_CARDS comes first.
                if (skills.Contains("organized"))
                {
                    cardsToDraw = 2;
                    discardOne = true;
                    if (asUserInput)
                    {
                        _AddForProcessingAsUserInput(state, "CLEAR_FRESH_POLICE_CARDS");
                    }
                    else
                    {
                        _AddForProcessing(state, "CLEAR_FRESH_POLICE_CARDS");
                    }
                }

                Row player = ((Query)state.state["game"]).First().Get<Row>("currentPlayer");
                for (int i = 0; i < cardsToDraw; i++)
                {
                    // Cards leave the deck at once; when a draw empties it, the discards are
                    // reshuffled in before the next draw, so with one card left an organized
                    // player's second card comes from the reshuffled pile.
                    Row card = ServerDeck.Draw("policeDeck", state.state);
                    int cardCount = ServerDeck.CountCards("policeDeck", state.state);
                    if (cardCount == 0)
                    {
                        ServerDeck.AddDiscardsAndReshuffle("policeDeck", state.state);
                    }
                    string takeCard = "GIVE_POLICE_CARD\\" + (string)player.Get<Text>("playerID") + "\\" + (int)card.Get<Number>("index") + "\\" + reason;
                    if (asUserInput)
                    {
                        _AddForProcessingAsUserInput(state, takeCard);
                    }
                    else
                    {
                        _AddForProcessing(state, takeCard);
                    }
                }

                // Captured before any queued PHASE change is applied, so it is the phase to return
                // to once the organized discard is done.
                string currentPhase = (string)((Query)state.state["game"]).First().Get<Text>("phase");
                if (discardOne)
                {
                    if (asUserInput)
                    {
                        // Each insert lands just before the first wait marker. Once the new marker
                        // has been inserted it is the first one, so the PHASE\<current> that
                        // follows lands ahead of it and is released with the rest.
                        _AddForProcessingAsUserInput(state, "FORCE_DISCARD\\1\\" + (string)player.Get<Text>("playerID"));
                        _AddForProcessingAsUserInput(state, "PHASE\\organized_choice");
                        _WaitForUserInputAsUserInput(state);
                        // When the current phase is chooseReward, no phase event is re-queued in
                        // this path.
                        if (currentPhase == "chooseReward")
                        {
                        }
                        else
                        {
                            _AddForProcessingAsUserInput(state, "PHASE\\" + currentPhase);
                        }
                    }
                    else
                    {
                        // Here the events are appended, so the restored phase waits behind the new
                        // marker until the organized discard completes.
                        _AddForProcessing(state, "FORCE_DISCARD\\1\\" + (string)player.Get<Text>("playerID"));
                        _AddForProcessing(state, "PHASE\\organized_choice");
                        _WaitForUserInput(state);
                        _AddForProcessing(state, "PHASE\\" + currentPhase);
                    }
                }

                if (completeAction)
                {
                    _AddForProcessing(state, "ACTION_COMPLETE");
                }
            }
        }

        /// <summary>
        /// Closes the current player's action. Order matters: USER_ACTION_TAKEN when no action was
        /// logged, ACTION_ENDED, then either EXIT_HOSPITAL or an end-of-turn police draw, and
        /// server_DRAW_EVENT last so the event draw follows the card draw in the output.
        /// </summary>
        private void _EndAction(
            GameState state)
        {
            Row currentPlayer = ((Query)state.state["game"]).First().Get<Row>("currentPlayer");

            // Automatically mark "did nothing one" if player forgot to log activity.

            if ((Value)currentPlayer.Get<Text>("chosenAction") == "none")
            {
                // chosenAction is read from state, so it reflects only actions already applied,
                // not ones still queued.
                _AddForProcessing(state, "USER_ACTION_TAKEN");
            }

            _AddForProcessing(state, "ACTION_ENDED");

            // A hospitalized player leaves hospital instead of drawing; the draw passes
            // completeAction false, so no ACTION_COMPLETE comes from it.
            if ((bool)currentPlayer.Get<Bool>("hospitalized"))
            {
                _AddForProcessing(state, "EXIT_HOSPITAL");
            }
            else
            {
                // Police card draw at end of turn
                _DrawPoliceCard(state, false, false, "endOfTurn");
            }
            

            // Event card draw at end of turn
            _AddForProcessing(state, "server_DRAW_EVENT");
        }

        /// <summary>
        /// Answers the resourceful prompt by letting the event draw go ahead;
        /// CHOICE_RESOURCEFUL_MADE precedes server_DRAW_EVENT, and _DrawEventCard stops at that
        /// prompt until skill_resourceful_choice_made is true.
        /// </summary>
        private void _Choice_Resourceful_Event(GameState state)
        {
            _AddForProcessing(state, "CHOICE_RESOURCEFUL_MADE");
            _AddForProcessing(state, "server_DRAW_EVENT");
        }

        /// <summary>
        /// Answers the resourceful prompt by placing two random punks within the punk limit; if
        /// they don't fit, crime rises instead. This path queues no server_DRAW_EVENT and continues
        /// through the reroll air-support check, which ends at server_TEST_FOR_GANGS.
        /// </summary>
        private void _Choice_Resourceful_Punks(GameState state)
        {
            _AddForProcessing(state, "CLEAR_REVERSIBLE_PUNKS");
            bool success = _AddPunks(state, 2, true, true, -1);
            if (!success)
            {
                _AddForProcessing(state, "INCREASE_CRIME\\punks\\RESOURCEFUL");
                _AddForProcessing(state, "server_TEST_FOR_CRIME_GAME_OVER");
            }
            _AddForProcessing(state, "CHOICE_RESOURCEFUL_MADE");
            _AddForProcessing(state, "server_CHECK_FOR_REROLLPUNKS_AIR_SUPPORT");
        }

        /// <summary>
        /// Shuffles the last investigated clue deck now. SHUFFLE carries the known status from
        /// before the shuffle and KNOWN_DECK the status after, so a client sees both.
        /// </summary>
        private void _Choice_Thorough_Shuffle(GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            string investigateTarget = (string)game.Get<Text>("investigateTarget");
            string cardDeck = "clue_" + investigateTarget + "Deck";
            string knownStatus = ServerDeck.GetKnownStatus(cardDeck, state.state);
            _AddForProcessing(state, "SHUFFLE\\" + investigateTarget + "\\" + knownStatus);
            ServerDeck.ShuffleDeck(cardDeck, state.state, false);
            knownStatus = ServerDeck.GetKnownStatus(cardDeck, state.state);
            _AddForProcessing(state, "KNOWN_DECK\\" + investigateTarget + "\\" + knownStatus);
            _AddForProcessing(state, "PHASE\\action");
        }

        /// <summary>
        /// Leaves the clue deck in its current order and returns to the action phase.
        /// </summary>
        private void _Choice_Thorough_DontShuffle(GameState state)
        {
            _AddForProcessing(state, "PHASE\\action");
        }

        /// <summary>
        /// Completes the rugged wait first, releasing events held behind that marker, then appends
        /// the rugged outcome: one forced discard by the rugged player behind a new wait marker,
        /// with PHASE\action held until that discard is done.
        /// </summary>
        private void _Choice_Rugged_AvoidHospital(GameState state)
        {
            _UserInputComplete(state);
            _AddForProcessing(state, "RUGGED_AVOID_HOSPITAL");
            Row game = ((Query)state.state["game"]).First();
            string rugged = (string)game.Get<Row>("ruggedPlayer").Get<Text>("playerID");
            _AddForProcessing(state, "FORCE_DISCARD\\1\\" + rugged);
            _AddForProcessing(state, "PHASE\\discardRugged");
            _WaitForUserInput(state);
            _AddForProcessing(state, "PHASE\\action");
        }

        /// <summary>
        /// Sends the rugged player to hospital. _GoToHospital may append its own wait marker;
        /// _UserInputComplete then removes the first marker in the queue, which is the older rugged
        /// one, so an injury discard still waits.
        /// </summary>
        private void _Choice_Rugged_GoToHospital(GameState state)
        {
            _AddForProcessing(state, "RUGGED_GO_TO_HOSPITAL");
            Row game = ((Query)state.state["game"]).First();
            Row ruggedPlayer = game.Get<Row>("ruggedPlayer");
            _GoToHospital(state, "choice", ruggedPlayer);
            _UserInputComplete(state);
            _AddForProcessing(state, "PHASE\\action");
        }

        /// <summary>
        /// Lets the previewed event happen: the choice is marked and the draw runs again.
        /// </summary>
        private void _Choice_Committed_AllowEvent(GameState state)
        {
            _AddForProcessing(state, "CHOICE_COMMITTED_MADE");
            _AddForProcessing(state, "server_DRAW_EVENT");
        }

        /// <summary>
        /// Spends one donut to skip the previewed event. If none is committed, one is committed
        /// first, so 0 committed queues COMMIT_DONUT then USE_UP_COMMITTED_DONUTS\1, while 2
        /// committed uses only one of them. The previewed card is drawn and discarded at once,
        /// before the draw is run again.
        /// </summary>
        private void _Choice_Committed_CancelEvent(GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            int donuts = (int)game.Get<Number>("committedDonuts");
            if (donuts == 0)
            {
                _AddForProcessing(state, "COMMIT_DONUT");
            }
            _AddForProcessing(state, "USE_UP_COMMITTED_DONUTS\\1");
            _AddForProcessing(state, "CHOICE_COMMITTED_MADE");
            _AddForProcessing(state, "NO_EVENT_DRAW");
            // The previewed card sits on top, so this draw removes it straight to the discard pile
            // with no effect applied.
            Row drawnEventCard = ServerDeck.Draw("eventDeck", state.state);
            ServerDeck.Discard("eventDeck", drawnEventCard, state.state);
            _AddForProcessing(state, "server_DRAW_EVENT");
        }

        /// <summary>
        /// Keeps the placed punks and goes to the reroll air-support check.
        /// </summary>
        private void _Choice_CityKnowledge_NoReroll(GameState state)
        {
            _AddForProcessing(state, "server_CHECK_FOR_REROLLPUNKS_AIR_SUPPORT");
        }

        /// <summary>
        /// Moves one punk out of the chosen hood: BUST_SUCCESS removes it, a second BUST_SUCCESS
        /// also removes the gang bonus punk when that hood got one, e.g. hood 3 with
        /// recentBonusPunkHood 3 queues two. One new random punk is then placed without the punk
        /// limit check.
        /// </summary>
        private void _Choice_CityKnowledge_Reroll(GameState state, int hood)
        {
            _AddForProcessing(state, "BUST_SUCCESS\\" + hood);
            if ((Value)((Query)state.state["game"]).First().Get<Number>("recentBonusPunkHood") == (Value)hood)
            {
                _AddForProcessing(state, "BUST_SUCCESS\\" + hood);
            }
            _AddForProcessing(state, "CLEAR_REVERSIBLE_PUNKS");
            _AddPunks(state, 1, true, false, -1);
            _AddForProcessing(state, "server_CHECK_FOR_REROLLPUNKS_AIR_SUPPORT");
        }

        /// <summary>
        /// Draws the next event card, but first passes three skill gates in order: resourceful,
        /// committed (only with donuts) and intuition. Each unanswered gate raises a prompt and
        /// returns; its answer queues server_DRAW_EVENT to come back here. A real draw then
        /// advances ongoing specials and parks the card in drawnEventCard for
        /// _SecondHalfOfDrawEvent.
        /// </summary>
        private void _DrawEventCard(GameState state)
        {
            // A noEventDraw flag skips this draw entirely and goes straight to the gang test.
            if ((bool)((Query)state.state["game"]).First().Get<Bool>("noEventDraw"))
            {
                ((Query)state.state["game"]).First()["noEventDraw"] = false;
                // The flag was cleared by a direct field write above, so it takes effect at once
                // and skips only this one draw.
                _AddForProcessing(state, "server_TEST_FOR_GANGS");
                return;
            }

            List<Text> skills = (List<Text>)((Query)state.state["game"]).First().Get<Row>("currentPlayer").Get<Group<Text>>("skills");
            if (skills.Contains("resourceful"))
            {
                if (!(bool)((Query)state.state["game"]).First().Get<Bool>("skill_resourceful_choice_made"))
                {
                    _AddForProcessing(state, "PHASE\\resourceful_choice");
                    return;
                }
            }

            if (skills.Contains("committed"))
            {
                // The committed gate is offered only when the current player has at least one
                // donut to spend.
                if ((float)((Query)state.state["game"]).First().Get<Row>("currentPlayer").Get<Number>("donuts") > 0.0f)
                {
                    if (!(bool)((Query)state.state["game"]).First().Get<Bool>("skill_committed_choice_made"))
                    {
                        _AddForProcessing(state, "PHASE\\committed_choice");
                        // The top card is drawn and handed back to PlaceOnTop so it can be
                        // previewed; this gate raises its phase without a wait marker.
                        Row card = ServerDeck.Draw("eventDeck", state.state);
                        ServerDeck.PlaceOnTop("eventDeck", card, state.state);
                        _AddForProcessing(state, "COMMITTED_PREVIEW\\" + (int)card.Get<Number>("index") + "\\" + (string)card.Get<Text>("title"));
                        return;
                    }
                }
            }

            if (skills.Contains("intuition"))
            {
                if (!(bool)((Query)state.state["game"]).First().Get<Bool>("skill_intuition_choice_made"))
                {
                    // Same peek as the committed gate, but the intuition prompt adds a wait
                    // marker, which the intuition answers complete.
                    Row card = ServerDeck.Draw("eventDeck", state.state);
                    ServerDeck.PlaceOnTop("eventDeck", card, state.state);
                    _AddForProcessing(state, "PEEK_EVENT\\" + (int)card.Get<Number>("index"));
                    _AddForProcessing(state, "PHASE\\intuition_choice");
                    _WaitForUserInput(state);
                    return;
                }
            }

            Row drawnEventCard = ServerDeck.Draw("eventDeck", state.state);
            int eventDeckSize = ServerDeck.CountCards("eventDeck", state.state);
            // An emptied event deck is refilled from its discards at once and costs one crime
            // step.
            if (eventDeckSize == 0)
            {
                ServerDeck.AddDiscardsAndReshuffle("eventDeck", state.state);
                _AddForProcessing(state, "INCREASE_CRIME\\emptyDeck\\");
                _AddForProcessing(state, "server_TEST_FOR_CRIME_GAME_OVER");
            }
            // Each ongoing special advances on every real draw: the jailbreak and car theft move
            // along their route, a riot may grow, and a gas leak rolls for an explosion.
            if (Helpers.IsSpecialJailbreak(state))
            {
                _MoveJailbreak(state);
            }
            if (Helpers.IsSpecialRiot(state))
            {
                _PossiblyAddToRiot(state, drawnEventCard);
            }
            bool gasLeakExploded = false;
            if (Helpers.IsSpecialGasLeak(state))
            {
                gasLeakExploded = _TestGasLeakExplosion(state);
            }

            if (Helpers.IsSpecialCarTheft(state))
            {
                _MoveCarTheft(state);
            }


            ((Query)state.state["game"]).First()["drawnEventCard"] = (Value)drawnEventCard;
            // In both explosion cases the second half is queued elsewhere: _DoGasLeakExplosion
            // queues it directly, and the air-support answers queue it once chosen.
            if (gasLeakExploded) { return; } // Save for air support completion
            _AddForProcessing(state, "server_SECOND_HALF_OF_DRAW_EVENT");
        }

        /// <summary>
        /// Resolves the card parked in drawnEventCard. Special cards go to _SpecialCard; any other
        /// card picks a random free location, places its punks and opens an emergency there. If the
        /// punks don't fit, the card is discarded and crime rises instead.
        /// </summary>
        private void _SecondHalfOfDrawEvent(GameState state)
        {
            Row drawnEventCard = ((Query)state.state["game"]).First().Get<Row>("drawnEventCard");
            List<Text> skills = (List<Text>)((Query)state.state["game"]).First().Get<Row>("currentPlayer").Get<Group<Text>>("skills");
            if ((Value)drawnEventCard.Get<Text>("type") == "special")
            {
                _SpecialCard(state, drawnEventCard);
            }
            else
            {
                // A random location of the card is tried first; it only changes if an emergency
                // already occupies it.
                List<Row> locations = (List<Row>)drawnEventCard.Get<Group<Row>>("location");
                int rand_num = rng.Next(locations.Count);
                Row desiredLocation = locations[rand_num];
                List<Row> currentEmergencies = ((Query)state.state["currentEmergencies"]).Get();
                foreach (Row currentEmergency in currentEmergencies)
                {
                    // Locations are compared by reference, so only the very same Row object counts
                    // as occupied.
                    if ((object)currentEmergency.Get<Row>("location") == (object)desiredLocation)
                    {
                        // Every location of the card already hosts an emergency, e.g. a card
                        // listing A and B with emergencies at both, so no free spot exists.
                        if (locations.All(loc => currentEmergencies.Exists(ce => (object)ce.Get<Row>("location") == (object)loc)))
                        {
                            ServerDeck.Discard("eventDeck", drawnEventCard, state.state);
                            _DrawEventCard(state); // draw another card! Could cause infinite loop!
                            return;
                        }
                        else
                        {
                            // At least one location is free, so re-rolling until an unoccupied one
                            // comes up ends; with locations A and B and an emergency at A it rolls
                            // until B. Later passes of the outer foreach then find no match,
                            // because the new choice is free.
                            bool validDest;
                            do
                            {
                                validDest = true;
                                rand_num = rng.Next(locations.Count);
                                desiredLocation = locations[rand_num];
                                foreach (Row testEmergency in currentEmergencies)
                                {
                                    if ((object)testEmergency.Get<Row>("location") == (object)desiredLocation)
                                    {
                                        validDest = false;
                                    }
                                }
                            } while (!validDest);
                        }
                    }
                }

                int punks = (int)drawnEventCard.Get<Number>("punks");
                _AddForProcessing(state, "CLEAR_REVERSIBLE_PUNKS");

                // The marker goes in before the punk events, so the DIE_ROLL and ADD_PUNK events
                // that _AddPunks appends land behind it.
                _WaitForUserInput(state);
                bool success = _AddPunks(state, punks, true, true, -1);
                if (!success)
                {
                    // _AddPunks queued nothing on failure, so removing the marker just added
                    // releases only what came before it.
                    _UserInputComplete(state);
                    ServerDeck.Discard("eventDeck", drawnEventCard, state.state);
                    int index = (int)drawnEventCard.Get<Number>("index");
                    _AddForProcessing(state, "DISCARD_EVENT\\" + index);
                    _AddForProcessing(state, "INCREASE_CRIME\\punks\\" + index);
                    _AddForProcessing(state, "server_TEST_FOR_CRIME_GAME_OVER");
                    _AddForProcessing(state, "ACTION_COMPLETE");
                    // The urgent check still runs on failure, so a discarded card of a colour
                    // already present can shift urgency.
                    _UpdateUrgent(state, drawnEventCard, currentEmergencies);
                    _AddForProcessing(state, "server_TEST_FOR_GANGS");
                }
                else
                {
                    // Inserted right after the first marker, which is the one just added if no
                    // earlier wait was pending, so ADD_EMERGENCY lands ahead of the punk events
                    // even though it could only be built once _AddPunks had succeeded.
                    _AddForProcessingAfterFirstUserInput(state, "ADD_EMERGENCY\\"
                        + (int)drawnEventCard.Get<Number>("index")
                        + "\\" + (string)desiredLocation.Get<Text>("name"));
                    _UserInputComplete(state);
                    // currentEmergencies was read before ADD_EMERGENCY was queued, so the new card
                    // is not in the list it compares against.
                    _UpdateUrgent(state, drawnEventCard, currentEmergencies);
                    if ((bool)drawnEventCard.Get<Bool>("unknownCircumstances"))
                    {
                        // A card with unknownCircumstances gets a circumstance drawn now; an
                        // emptied circumstance deck is refilled from its discards at once.
                        Row circumstanceCard = ServerDeck.Draw("circumstanceDeck", state.state);
                        int cardCount = ServerDeck.CountCards("circumstanceDeck", state.state);
                        if (cardCount == 0)
                        {
                            ServerDeck.AddDiscardsAndReshuffle("circumstanceDeck", state.state);
                        }
                        _AddForProcessing(state,
                            "ADD_CIRCUMSTANCE\\" + (int)drawnEventCard.Get<Number>("index")
                            + "\\" + (int)circumstanceCard.Get<Number>("index"));
                    }

                    // UI will determine if we should air support/ask user about anything long running only, after this.
                    if (skills.Contains("cityknowledge") && punks > 0)
                    {
                        // With punks placed, city knowledge offers its reroll first; without the
                        // skill the reroll air-support check follows, and a card with no punks
                        // goes straight to the gang test.
                        _AddForProcessing(state, "PHASE\\cityknowledge_choice");
                    }
                    else if (punks > 0)
                    {
                        _AddForProcessing(state, "server_CHECK_FOR_REROLLPUNKS_AIR_SUPPORT");
                    }
                    else
                    {
                        _AddForProcessing(state, "server_TEST_FOR_GANGS");
                    }
                }
            }
        }

        /// <summary>
        /// Moves the urgent mark when the drawn card shares a colour with an existing emergency.
        /// Only the first matching emergency is handled. If nothing is urgent it becomes urgent.
        /// Otherwise, unless it is the only one of its colour and already urgent, the current
        /// urgent emergency is removed at a crime cost and the first non-urgent emergency of the
        /// card's colour is marked. For example, with red 5 urgent and red 8 not, a red draw
        /// removes 5, raises crime and marks 8.
        /// </summary>
        private void _UpdateUrgent(GameState state, Row card, List<Row> currentEmergencies)
        {
            string cardColor = (string)card.Get<Text>("color");
            foreach (Row testEmergency in currentEmergencies)
            {
                string testColor = (string)testEmergency.Get<Row>("card").Get<Text>("color");
                if (testColor == cardColor)
                {
                    // If several emergencies are flagged urgent, the last one in the list is
                    // taken.
                    Row currentUrgent = null;
                    foreach (Row urgentStateEmergency in currentEmergencies)
                    {
                        if ((bool)urgentStateEmergency.Get<Bool>("urgent"))
                        {
                            currentUrgent = urgentStateEmergency;
                        }
                    }
                    int newUrgentIndex = (int)testEmergency.Get<Row>("card").Get<Number>("index");
                    if (currentUrgent == null)
                    {
                        _AddForProcessing(state, "SET_URGENT\\" + newUrgentIndex);
                    }
                    else
                    {
                        // Counts emergencies of the matched colour and how many of them are
                        // urgent.
                        int matchColorCount = 0;
                        int urgentColorMatchCount = 0;
                        foreach (Row testCompareEmergency in currentEmergencies)
                        {
                            if ((Value)testCompareEmergency.Get<Row>("card").Get<Text>("color") == testColor)
                            {
                                matchColorCount++;
                                if ((bool)testCompareEmergency.Get<Bool>("urgent"))
                                {
                                    urgentColorMatchCount++;
                                }
                            }
                        }

                        // Already a consistent color urgency
                        if (matchColorCount == 1 && urgentColorMatchCount == 1)
                        {
                            // With one emergency of this colour that is already urgent, nothing
                            // changes; the loop goes on, but no other emergency shares this
                            // colour.
                            continue;
                        }

                        // Remove urgent state, and set ourselves urgent
                        int oldUrgentIndex = (int)currentUrgent.Get<Row>("card").Get<Number>("index");
                        // Removing the old urgent emergency costs a crime step, followed by the
                        // crime game-over test.
                        _AddForProcessing(state, "REMOVE_EMERGENCY\\" + oldUrgentIndex);
                        _AddForProcessing(state, "INCREASE_CRIME\\urgent\\" + oldUrgentIndex);
                        _AddForProcessing(state, "server_TEST_FOR_CRIME_GAME_OVER");
                        // Remove urgency status from the other color match, if any exists
                        foreach (Row testCompareEmergency in currentEmergencies)
                        {
                            if (!(bool)testCompareEmergency.Get<Bool>("urgent")
                                && (Value)testCompareEmergency.Get<Row>("card").Get<Text>("color") == cardColor)
                            {
                                // The first non-urgent emergency of the drawn card's colour
                                // becomes urgent; with blue 3 alone and red 5 urgent, a blue draw
                                // removes 5 and marks 3.
                                _AddForProcessing(state, "SET_URGENT\\"
                                    + (int)testCompareEmergency.Get<Row>("card").Get<Number>("index"));
                                break;
                            }
                        }

                    }
                    // Only the first emergency matching the card's colour is acted on.
                    break;
                }
            }
        }

        /// <summary>
        /// Places count punks, each in a rolled hood 1 to 6 or in specifiedHood when it isn't -1.
        /// With respectMaxPunks it first checks the total fits, and on failure returns false with
        /// nothing queued. A rolled hood matching an extraPunk gang reserves one more space, at
        /// most one however many punks hit it. Reversible placements also add that gang bonus punk,
        /// tagged GANGBONUS. A count of 0 queues nothing and returns true.
        /// </summary>
        private bool _AddPunks(
            GameState state,
            int count,
            bool reversible,
            bool respectMaxPunks,
            int specifiedHood)
        {
            Row game = ((Query)state.state["game"]).First();
            int[] punks = new int[count];
            // activePunks is the stored count, so punks queued earlier in the same request are not
            // included.
            int activePunks = (int)game.Get<Number>("activePunks");
            int maxPunks = (int)game.Get<Number>("maxPunks");

            Row extraPunksGang = ((Query)state.state["activeGangs"]).Where("type", "extraPunk").First();
            int needToSubtractMaxSpace = 0;

            for (int i = 0; i < punks.Length; i++)
            {
                if (specifiedHood == -1)
                {
                    // Next(1, 7) gives hoods 1 to 6, each equally likely.
                    punks[i] = rng.Next(1, 7);
                }
                else
                {
                    punks[i] = specifiedHood;
                }

                if (extraPunksGang != null && (Value)extraPunksGang.Get<Number>("hood") == punks[i])
                {
                    needToSubtractMaxSpace = 1;
                }
            }

            // For example, 10 active, a maximum of 12, two punks and a gang hit: 10 + 2 + 1 = 13
            // exceeds 12, so nothing is placed.
            if (respectMaxPunks && activePunks + punks.Length + needToSubtractMaxSpace > maxPunks)
            {
                return false;
            }

            for (int i = 0; i < punks.Length; i++)
            {
                int hood = punks[i];
                // Each punk gets its DIE_ROLL event before its ADD_PUNK, in rolled order;
                // recentPunkPlacement, read by the air-support reroll, lists positions in this
                // order.
                _AddForProcessing(state, "DIE_ROLL\\" + hood + "\\placepunks");
                if (reversible)
                {
                    _AddForProcessing(state, "ADD_PUNK\\" + hood + "\\REVERSIBLE");
                }
                else
                {
                    _AddForProcessing(state, "ADD_PUNK\\" + hood + "\\PERMANENT");
                }
            }

            if (needToSubtractMaxSpace == 1)
            {
                if (reversible)
                {
                    // Don't want to reroll extra punk neighborhoods
                    _AddForProcessing(state, "ADD_PUNK\\" + (int)extraPunksGang.Get<Number>("hood") + "\\GANGBONUS");
                }
            }

            return true;
        }

        /// <summary>
        /// Only switches to the bust phase and records the target hood; the rolls happen in
        /// _DoBustPunks.
        /// </summary>
        private void _PrepareBustPunks(GameState state, int hood)
        {
            _AddForProcessing(state, "PHASE\\bustpunks");
            _AddForProcessing(state, "TARGET_PUNKS\\" + hood);
        }

        /// <summary>
        /// Only the four clue deck names weapon, witness, morgue and crimescene are accepted; any
        /// other type queues nothing and the phase stays as it was.
        /// </summary>
        private void _PrepareInvestigate(GameState state, string type)
        {
            if (type == "weapon" || type == "witness" || type == "morgue" || type == "crimescene")
            {
                _AddForProcessing(state, "TARGET_INVESTIGATE\\" + type);
                _AddForProcessing(state, "PHASE\\investigate");
            }
        }

        /// <summary>
        /// Switches to the emergency phase and records the target; the rolls happen in
        /// _DoEmergency.
        /// </summary>
        private void _PrepareEmergency(GameState state, int emergency)
        {
            _AddForProcessing(state, "PHASE\\emergency");
            _AddForProcessing(state, "TARGET_EMERGENCY\\" + emergency);
        }

        /// <summary>
        /// Resolves the given emergency at once with no roll: a hidden circumstance is revealed,
        /// success is recorded, federal agents are used, the reward is granted and the emergency is
        /// removed. The emergency is found by its card index; if several match, the last one wins.
        /// </summary>
        private void _Connected(GameState state, int emergency)
        {
            _AddForProcessing(state, "TARGET_EMERGENCY\\" + emergency);

            Row game = ((Query)state.state["game"]).First();
            List<Row> currentEmergencies = ((Query)state.state["currentEmergencies"]).Get();
            Row currentEmergency = null;
            foreach (Row emergencyCheck in currentEmergencies)
            {
                if ((Value)emergencyCheck.Get<Row>("card").Get<Number>("index") == emergency)
                {
                    currentEmergency = emergencyCheck;
                }
            }

            if (currentEmergency.Get<Row>("circumstance") != null
                && (Value)currentEmergency.Get<Bool>("circumstanceHidden") == true)
            {
                // The reveal is queued before the reward, so stolenGoods or insiderKnowledge
                // bonuses from _EmergencyReward follow it in the output.
                _AddForProcessing(state, "REVEAL_CIRCUMSTANCE\\" + emergency
                    + "\\" + (int)currentEmergency.Get<Row>("circumstance").Get<Number>("index"));
            }

            _AddForProcessing(state, "EMERGENCY_SUCCESS");
            _AddForProcessing(state, "USE_FEDERAL_AGENTS\\" + emergency);
            _EmergencyReward(state, currentEmergency);
            _AddForProcessing(state, "REMOVE_EMERGENCY\\" + emergency);
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        private void _CancelBustPunks(GameState state)
        {
            _AddForProcessing(state, "BUST_PUNKS_CANCELED");
            _AddForProcessing(state, "PHASE\\action");
        }

        private void _CancelInvestigate(GameState state)
        {
            _AddForProcessing(state, "CANCELED_INVESTIGATE");
            _AddForProcessing(state, "PHASE\\action");
        }

        /// <summary>
        /// Backs out of an emergency; a committed SWAT team is uncommitted so it stays available.
        /// </summary>
        private void _CancelEmergency(GameState state)
        {
            _AddForProcessing(state, "CANCELED_EMERGENCY");
            if ((bool)((Query)state.state["game"]).First().Get<Bool>("swatCommitted"))
            {
                _AddForProcessing(state, "UNCOMMIT_SWAT_TEAM");
            }
            _AddForProcessing(state, "PHASE\\action");
        }

        /// <summary>
        /// Commits one card of another player's hand for request assistance; the hand index stays
        /// text here.
        /// </summary>
        private void _RequestAssistanceCard(
            GameState state,
            string playerId,
            string handIndex)
        {
            _AddForProcessing(state, "REQUEST_ASSISTANCE_CARD\\" + playerId + "\\" + handIndex);
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Reverses _RequestAssistanceCard for the same player and hand index.
        /// </summary>
        private void _UncommitAssistanceCard(
            GameState state,
            string playerId,
            string handIndex)
        {
            _AddForProcessing(state, "UNCOMMIT_ASSISTANCE_CARD\\" + playerId + "\\" + handIndex);
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Checks hoods 1 to 6 and gives a gang to each with 4 or more punks and no gang yet. For
        /// hood 2 with 4 punks and no gang, a gang card is drawn and ADD_GANG\2\&lt;index&gt;
        /// queued; if the gang deck is empty, crime rises instead. Ends by chaining to the
        /// hand-limit check.
        /// </summary>
        private void _TestForGangs(
            GameState state)
        {
            // Place a gang in each open neighborhood, if an empty exists
            for (int i = 1; i <= 6; i++)
            {
                Row gameLocation = Helpers.GetPunksGameLocation(state.state, state.staticData.data, i);
                Number n = gameLocation.Get<Number>("punks");
                int punkCount = 0;
                // A missing punk value counts as zero.
                if ((Value)n != null) { punkCount = (int)n;}
                if (punkCount >= 4)
                {
                    // Check existing gang
                    Row existingGang = null;
                    // activeGangs is searched for this hood only when it has any rows.
                    if (((Query)state.state["activeGangs"]).Get().Count > 0)
                    {
                        existingGang = ((Query)state.state["activeGangs"]).Where("hood", i).First();
                    }

                    if (existingGang == null)
                    {
                        // Draw and add a new gang

                        // Only reasonable way to verify empty, it seems.
                        if (ServerDeck.CountCards("gangDeck", state.state) == 0)
                        {
                            _AddForProcessing(state, "INCREASE_CRIME\\gangs\\");
                            _AddForProcessing(state, "server_TEST_FOR_CRIME_GAME_OVER");
                        }
                        else
                        {
                            Row gang = ServerDeck.Draw("gangDeck", state.state);
                            _AddForProcessing(state, "ADD_GANG\\" + i + "\\" + (int)gang.Get<Number>("index"));
                        }
                    }
                }
            }

            // The hand-limit step always follows, so every event draw ends in the gang test and
            // then the hand-limit check.
            _AddForProcessing(state, "server_CHECK_HAND_LIMIT");
        }

        /// <summary>
        /// Forces the current player down to 7 cards, e.g. 9 cards gives FORCE_DISCARD\2, then
        /// chains to the next turn. server_NEW_TURN is appended after the wait marker, so the turn
        /// only advances once the discards are done.
        /// </summary>
        private void _CheckHandLimit(
            GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            Row player = game.Get<Row>("currentPlayer");
            List<Row> cards = (List<Row>)player.Get<Group<Row>>("hand");
            int playerCardCount = cards.Count;
            if (playerCardCount > 7)
            {
                _AddForProcessing(state, "FORCE_DISCARD\\" + (playerCardCount - 7) + "\\" + (string)player.Get<Text>("playerID"));
                _AddForProcessing(state, "PHASE\\discardExcess");
                _WaitForUserInput(state);
            }
            _AddForProcessing(state, "server_NEW_TURN");
        }

        /// <summary>
        /// Rolls for the target emergency. Committed police cards are discarded and donuts used up
        /// first, and a hidden circumstance is revealed before the attempts and chance are fixed.
        /// Up to attempts six-sided rolls follow, and the first roll at or above chance succeeds.
        /// With 3 attempts and chance 5, rolls 2 then 6 give one fail and a success. Results are
        /// parked in airSupport_ fields for the second half and any air-support reroll.
        /// </summary>
        private void _DoEmergency(
            GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            Row currentEmergency = game.Get<Row>("targetEmergency");
            List<Row> committedCards = (List<Row>)game.Get<Group<Row>>("committedCards");

            foreach (Row committedCard in committedCards)
            {
                // Committed cards leave for the police discard pile at once, and the client is
                // told by DISCARD_POLICECARD.
                ServerDeck.Discard("policeDeck", committedCard, state.state);
                _AddForProcessing(state, "DISCARD_POLICECARD\\" + (int)committedCard.Get<Number>("index"));
            }

            int committedDonuts = (int)game.Get<Number>("committedDonuts");
            if (committedDonuts > 0)
            {
                _AddForProcessing(state, "USE_UP_COMMITTED_DONUTS\\" + committedDonuts);
            }

            if (currentEmergency.Get<Row>("circumstance") != null
                && (Value)currentEmergency.Get<Bool>("circumstanceHidden") == true)
            {
                _AddForProcessing(state, "REVEAL_CIRCUMSTANCE\\"
                    + (int)currentEmergency.Get<Row>("card").Get<Number>("index")
                    + "\\" + (int)currentEmergency.Get<Row>("circumstance").Get<Number>("index"));
            }

            int attempts = Helpers.GetEmergencyAttemptsConsideringCircumstances(state);
            int chance = Helpers.GetEmergencyChanceConsideringCircumstances(state);
            // If a circumstance changes penalties, we will need to move that into the rule_engine
            _AddForProcessing(state, "EMERGENCY_ATTEMPTS_FINALIZED\\" + attempts + "\\" + chance);

            bool success = false;
            // Stops at the first success, so later attempts are not rolled.
            for (int i = 0; i < attempts; i++)
            {
                int rand_num = rng.Next(1, 7);
                _AddForProcessing(state, "DIE_ROLL\\" + rand_num + "\\emergency");
                if (rand_num >= chance)
                {
                    _AddForProcessing(state, "EMERGENCY_SUCCESS");
                    success = true;
                    break;
                }
                _AddForProcessing(state, "EMERGENCY_FAIL");
            }

            // These fields are read back by _ServerSecondHalfOfEmergency and
            // _AirSupport_DoEmergency, which may be separate requests.
            game["airSupport_currentEmergency"] = (Value)currentEmergency;
            game["airSupport_success"] = (Value)success;
            game["airSupport_attempts"] = (Value)attempts;
            game["airSupport_chance"] = (Value)chance;

            _AddForProcessing(state, "DID_EMERGENCY");

            //If failed, check for air support. Set up handling and wait for player input.
            if (!success && attempts > 0)
            {
                _AddForProcessing(state, "server_CHECK_FOR_EMERGENCY_AIR_SUPPORT");
            }
            else
            {
                _AddForProcessing(state, "server_SECOND_HALF_OF_EMERGENCY");
            }
        }

        /// <summary>
        /// Offers the air-support phase if any player can use it, otherwise continues to the
        /// emergency's second half; no wait marker is added here.
        /// </summary>
        private void _Server_CheckForEmergencyAirSupport(
            GameState state)
        {
            if (_AnyoneHasAirSupport(state))
            {
                _AddForProcessing(state, "PHASE\\emergencyAirSupport");
            }
            else
            {
                _AddForProcessing(state, "server_SECOND_HALF_OF_EMERGENCY");
            }
        }

        /// <summary>
        /// Offers air support for a bust with failed rolls, otherwise finishes the bust.
        /// </summary>
        private void _Server_CheckForBustPunksAirSupport(
            GameState state)
        {
            if (_AnyoneHasAirSupport(state))
            {
                _AddForProcessing(state, "PHASE\\punksAirSupport");
            }
            else
            {
                _AddForProcessing(state, "server_SECOND_HALF_OF_BUST_PUNKS");
            }
        }

        /// <summary>
        /// Offers an air-support reroll of punk placement, otherwise goes on to the gang test.
        /// </summary>
        private void _Server_CheckForRerollPunksAirSupport(
            GameState state)
        {
            if (_AnyoneHasAirSupport(state))
            {
                _AddForProcessing(state, "PHASE\\placePunksAirSupport");
            }
            else
            {
                _AddForProcessing(state, "server_TEST_FOR_GANGS");
            }
        }
        

        /// <summary>
        /// Finishes an emergency. A success grants the reward and removes the emergency; a failure
        /// with penalty hospital2 injures the current player, or offers the rugged choice when that
        /// player is rugged and holds cards. Any other penalty adds nothing here. SWAT use and
        /// redirect traffic discards then follow, and the turn returns to the action phase.
        /// </summary>
        private void _SecondHalfOfEmergency(
            GameState state,
            Row currentEmergency,
            bool success)
        {
            Row game = ((Query)state.state["game"]).First();
            _AddForProcessing(state, "USER_ACTION_TAKEN");
            if (success)
            {
                _EmergencyReward(state, currentEmergency);
                _AddForProcessing(state, "REMOVE_EMERGENCY\\"
                    + (int)currentEmergency.Get<Row>("card").Get<Number>("index"));
            }
            else
            {
                Text penaltyText = currentEmergency.Get<Row>("card").Get<Text>("penalty");
                // A missing penalty is read as null, so it simply fails the hospital2 comparison.
                string penaltyString = (Value)penaltyText == null ? null : (string)penaltyText;
                if (penaltyString == "hospital2")
                {
                    //* injured
                    Row player = ((Query)state.state["game"]).First().Get<Row>("currentPlayer");
                    List<Text> skills = (List<Text>)player.Get<Group<Text>>("skills");
                    List<Row> hand = (List<Row>)player.Get<Group<Row>>("hand");
                    if (skills.Contains("rugged") && hand.Count != 0)
                    {
                        _AddForProcessing(state, "SET_RUGGED_PLAYER\\" + (string)player.Get<Text>("playerID"));
                        _AddForProcessing(state, "PHASE\\rugged_choice");
                        // The rugged prompt waits for input, so the SWAT, discard and phase events
                        // below stay held until it is answered.
                        _WaitForUserInput(state);
                    }
                    else
                    {
                        _GoToHospital(state, "emergency", player);
                    }
                }

            }

            if ((bool)game.Get<Bool>("swatCommitted"))
            {
                _AddForProcessing(state, "USE_SWAT");
            }

            // Every committed redirect traffic card is discarded, win or lose.
            List<Row> traffics = (List<Row>)game.Get<Group<Row>>("committedRedirectTrafficCards");
            foreach (Row card in traffics)
            {
                ServerDeck.Discard("policeDeck", card, state.state);
                _AddForProcessing(state, "DISCARD_POLICECARD\\" + (int)card.Get<Number>("index"));
            }

            _AddForProcessing(state, "SET_ACTION_TAKEN\\handleemergency");
            _AddForProcessing(state, "PHASE\\action");
        }

        /// <summary>
        /// Draws up to the allowed attempts from one clue deck. Each clue raises the count stored
        /// in clue_&lt;target&gt;Count; reaching the static target for that deck earns a donut,
        /// empties the deck and ends the attempts. Bad cards are reported, and the second and later
        /// ones are buried. A finished deck may end or advance the game; an unfinished one is
        /// shuffled now, or left to the thorough choice.
        /// </summary>
        private void _DoInvestigate(
            GameState state)
        {
            _AddForProcessing(state, "USER_ACTION_TAKEN");
            Row game = ((Query)state.state["game"]).First();
            string investigateTarget = (string)game.Get<Text>("investigateTarget");
            string cardDeck = "clue_" + investigateTarget + "Deck";
            string countKey = "clue_" + investigateTarget + "Count";
            int attempts = Helpers.GetInvestigateAttempts(state);
            _AddForProcessing(state, "INVESTIGATE_ATTEMPTS_FINALIZED\\" + attempts);

            bool deckCompleted = false;
            int badCards = 0;
            while (attempts > 0)
            {
                Row card = ServerDeck.Draw(cardDeck, state.state);
                if ((bool)card.Get<Bool>("isClue"))
                {
                    _AddForProcessing(state, "CLUE_CARD\\" + (string)card.Get<Text>("title") + "\\" + (int)card.Get<Number>("index"));
                    // The found count lives in a game field written directly, so it carries over
                    // between investigations; a missing value starts at zero.
                    Number foundValue = game.Get<Number>(countKey);
                    int found = 0;
                    if ((Value)foundValue != null) { found = (int)foundValue; }
                    int newFound = found + 1;
                    game[countKey] = (Value)newFound;
                    int needed = (int)((Query)state.staticData.data["clueCounts"]).First().Get<Number>(investigateTarget);
                    // For example, with 3 clues needed and 2 found, the next clue makes 3 and
                    // completes the deck.
                    if (newFound == needed)
                    {
                        _AddForProcessing(state, "ADD_DONUT\\" + (string)game.Get<Row>("currentPlayer").Get<Text>("playerID") + "\\clues");
                        int remaining = ServerDeck.CountCards(cardDeck, state.state);
                        for (int i = 0; i < remaining; i++)
                        {
                            // Draws every remaining card so the completed deck ends empty.
                            ServerDeck.Draw(cardDeck, state.state);
                        }
                        attempts = 0;
                        deckCompleted = true;
                    }
                }
                else
                {
                    _AddForProcessing(state, "BAD_CLUE_CARD\\" + (string)card.Get<Text>("title"));
                    // The first bad card of this investigation is not buried; from the second on,
                    // each is passed to Bury. Bad, clue, bad therefore buries only the third card.
                    if (badCards != 0)
                    {
                        ServerDeck.Bury(cardDeck, card, state.state);
                    }
                    badCards++;
                }
                attempts--;
            }

            bool shuffleNeeded = false;
            if (!deckCompleted)
            {
                shuffleNeeded = true;
            }
            else
            {
                int emptyDecks = 0;
                // These are the stored size fields, read before the SET_CLUE_CARD_COUNT below is
                // queued.
                if ((Value)game.Get<Number>("clue_weaponDeckSize") == 0) { emptyDecks++; }
                if ((Value)game.Get<Number>("clue_witnessDeckSize") == 0) { emptyDecks++; }
                if ((Value)game.Get<Number>("clue_crimesceneDeckSize") == 0) { emptyDecks++; }
                if ((Value)game.Get<Number>("clue_morgueDeckSize") == 0) { emptyDecks++; }
                if (emptyDecks >= 3)
                {
                    // With three or more clue decks empty, date 15 or earlier ends the game in a
                    // win, while a later date makes the murderer arrestable.
                    if ((float)game.Get<Number>("date") <= 15.0f)
                    {
                        _AddForProcessing(state, "GAME_OVER\\preArrestWin");
                        _AddForProcessing(state, "PHASE\\gameover");
                    }
                    else
                    {
                        _AddForProcessing(state, "MURDERER_ARRESTABLE");
                    }
                }
            }

            _AddForProcessing(state, "SET_CLUE_CARD_COUNT\\" + investigateTarget + "\\" + ServerDeck.CountCards(cardDeck, state.state));

            List<Row> committedCards = (List<Row>)game.Get<Group<Row>>("committedCards");
            foreach (Row committedCard in committedCards)
            {
                ServerDeck.Discard("policeDeck", committedCard, state.state);
                _AddForProcessing(state, "DISCARD_POLICECARD\\" + (int)committedCard.Get<Number>("index"));
            }

            int committedDonuts = (int)game.Get<Number>("committedDonuts");
            if (committedDonuts > 0)
            {
                _AddForProcessing(state, "USE_UP_COMMITTED_DONUTS\\" + committedDonuts);
            }

            _AddForProcessing(state, "DID_INVESTIGATE");
            _AddForProcessing(state, "SET_ACTION_TAKEN\\investigate");

            if (shuffleNeeded)
            {
                // An unfinished deck is shuffled, unless the thorough player gets to choose; that
                // choice is answered by _Choice_Thorough_Shuffle or _Choice_Thorough_DontShuffle.
                List<Text> skills = (List<Text>)((Query)state.state["game"]).First().Get<Row>("currentPlayer").Get<Group<Text>>("skills");
                if (skills.Contains("thorough"))
                {
                    string knownStatus = ServerDeck.GetKnownStatus(cardDeck, state.state);
                    _AddForProcessing(state, "KNOWN_DECK\\" + investigateTarget + "\\" + knownStatus);
                    _AddForProcessing(state, "PHASE\\thorough_choice");
                }
                else
                {
                    string knownStatus = ServerDeck.GetKnownStatus(cardDeck, state.state);
                    _AddForProcessing(state, "SHUFFLE\\" + investigateTarget + "\\" + knownStatus);
                    ServerDeck.ShuffleDeck(cardDeck, state.state, false);
                    knownStatus = ServerDeck.GetKnownStatus(cardDeck, state.state);
                    _AddForProcessing(state, "KNOWN_DECK\\" + investigateTarget + "\\" + knownStatus);
                    _AddForProcessing(state, "PHASE\\action");
                }
            }
            else
            {
                _AddForProcessing(state, "PHASE\\action");
            }
        }

        /// <summary>
        /// Rolls arrests against either a hood's punks or an ongoing special. Committed cards and
        /// donuts are spent first. Each roll at or above chance arrests one target, and rolling
        /// stops when none remain. If the murderer is arrestable and in the bust hood, one extra
        /// target exists. Results are parked in airsupport_ fields for the second half and for
        /// air-support rerolls.
        /// </summary>
        private void _DoBustPunks(
            GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            List<Row> committedCards = (List<Row>)game.Get<Group<Row>>("committedCards");
            foreach (Row committedCard in committedCards)
            {
                ServerDeck.Discard("policeDeck", committedCard, state.state);
                _AddForProcessing(state, "DISCARD_POLICECARD\\" + (int)committedCard.Get<Number>("index"));
            }

            int committedDonuts = (int)game.Get<Number>("committedDonuts");
            if (committedDonuts > 0)
            {
                _AddForProcessing(state, "USE_UP_COMMITTED_DONUTS\\" + committedDonuts);
            }

            int bustHood = -1;
            int startPunksInHood = 0;
            bool murdererPresent = false;
            Text targetSpecial = game.Get<Text>("targetSpecial");
            // A missing or empty targetSpecial means a hood bust; bustHood stays -1 for a special.
            bool targetIsHood = (Value)targetSpecial == null || (Value)targetSpecial == "";
            if (!targetIsHood)
            {
                switch ((string)targetSpecial)
                {
                    case "RIOT":
                        startPunksInHood = (int)game.Get<Number>("specialRiotPunks");
                        break;
                    case "AMOK":
                        startPunksInHood = (int)game.Get<Number>("specialAmokPunks");
                        break;
                    case "JAILBREAK":
                        startPunksInHood = (int)game.Get<Number>("specialJailbreakPunks");
                        break;
                }
            }
            else
            {
                bustHood = (int)game.Get<Number>("targetPunks");
                startPunksInHood = Helpers.PunksInHood(state, bustHood);
                Bool murdererArrestable = game.Get<Bool>("murdererArrestable");
                if ((Value)murdererArrestable != null && (bool)murdererArrestable)
                {
                    Number murdererHood = game.Get<Number>("murdererHood");
                    if ((Value)murdererHood != null && (int)murdererHood == bustHood)
                    {
                        murdererPresent = true;
                    }
                }
            }

            int remainingPunks = startPunksInHood;
            if (murdererPresent)
            {
                // The murderer counts toward remainingPunks but not startPunksInHood. With 2 punks
                // and the murderer there, 3 successes exceed the start count, which
                // _SecondHalfOfBustPunks treats as a win.
                remainingPunks++;
            }

            int attempts = Helpers.GetArrestAttempts(state);
            int chance = Helpers.GetArrestChance(state);
            _AddForProcessing(state, "BUST_ATTEMPTS_FINALIZED\\" + attempts);

            int successes = 0;
            int failures = 0;
            for (int i = 0; i < attempts; i++)
            {
                if (remainingPunks == 0)
                {
                    break;
                }
                int roll = rng.Next(1, 7);
                _AddForProcessing(state, "DIE_ROLL\\" + roll + "\\arrest");
                bool arrested = roll >= chance;
                // The event target is the hood number for a hood bust and the special's name
                // otherwise.
                string target = targetIsHood ? bustHood.ToString() : (string)targetSpecial;
                if (arrested)
                {
                    _AddForProcessing(state, "BUST_SUCCESS\\" + target);
                    successes++;
                    remainingPunks--;
                }
                else
                {
                    _AddForProcessing(state, "BUST_FAILURE\\" + target);
                    failures++;
                }
            }

            game["airsupport_successes"] = (Value)successes;
            game["airsupport_failures"] = (Value)failures;
            game["airsupport_startPunksInHood"] = (Value)startPunksInHood;
            game["airsupport_bustHood"] = (Value)bustHood;
            game["airsupport_specialType"] = (Value)game.Get<Text>("targetSpecial");
            game["airsupport_remainingPunks"] = (Value)remainingPunks;
            game["airsupport_arrestChance"] = (Value)chance;

            // Air support is offered only when some targets remain uncaught and at least one roll
            // failed.
            if (successes < startPunksInHood && failures > 0)
            {
                _AddForProcessing(state, "server_CHECK_FOR_BUSTPUNKS_AIR_SUPPORT");
            }
            else
            {
                _AddForProcessing(state, "server_SECOND_HALF_OF_BUST_PUNKS");
            }
        }

        /// <summary>
        /// Reports whether any player can use air support. An active noPoliceCard gang blocks it
        /// for everyone; otherwise it is true as soon as any player's startingHand holds a card of
        /// type airsupport.
        /// </summary>
        private bool _AnyoneHasAirSupport(
            GameState state)
        {
            if (((Query)state.state["activeGangs"]).Where("type", "noPoliceCard").First() != null)
            {
                return false;
            }

            List<Row> players = ((Query)state.state["players"]).Get();
            foreach (Row player in players)
            {
                string policeId = (string)player.Get<Row>("police").Get<Text>("id");
                List<Row> startingHand = (List<Row>)player.Get<Group<Row>>("startingHand");
                foreach (Row card in startingHand)
                {
                    if ((Value)card.Get<Text>("type") == "airsupport")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finishes a bust from its success count. More successes than punks, which only the
        /// murderer allows, wins the game. Clearing the target exactly revives downed officers
        /// there, removes a targeted special and any gang in that hood. Committed officers go to
        /// holding, 3 or more successes earn a donut, and zero successes injure the player unless
        /// the rugged choice applies.
        /// </summary>
        private void _SecondHalfOfBustPunks(
            GameState state,
            int successes,
            int startPunksInHood,
            int bustHood)
        {
            _AddForProcessing(state, "USER_ACTION_TAKEN");
            Row game = ((Query)state.state["game"]).First();
            if (successes > startPunksInHood)
            {
                _AddForProcessing(state, "GAME_OVER\\win_arrest");
                _AddForProcessing(state, "PHASE\\gameover");
            }

            if (successes == startPunksInHood)
            {
                Row punksLocation = Helpers.GetPunksGameLocation(state.state, state.staticData.data, bustHood);
                List<Row> downOfficers = ((Query)state.state["officers"]).Where("status", "down").Get();
                bool officerRevived = false;
                foreach (Row officer in downOfficers)
                {
                    // A downed officer is revived only if its location is the very same Row as the
                    // static location of the cleared hood.
                    if ((object)officer.Get<Row>("location") == (object)punksLocation.Get<Row>("staticLocation"))
                    {
                        officerRevived = true;
                        int officerIndex = (int)officer.Get<Number>("index");
                        _AddForProcessing(state, "REVIVE_OFFICER\\" + officerIndex);
                        _AddForProcessing(state, "MOVE_OFFICER\\" + officerIndex + "\\holding");
                    }
                }
                if (officerRevived)
                {
                    // The police-draw block is lifted by the static location's name, the same name
                    // _OfficerDownChoice used when it placed the block.
                    _AddForProcessing(state, "REMOVE_SPECIAL_PREVENT_POLICE_DRAW\\" + (string)punksLocation.Get<Row>("staticLocation").Get<Text>("name"));
                }
            }

            if (successes == startPunksInHood)
            {
                Text targetSpecial = game.Get<Text>("targetSpecial");
                if ((Value)targetSpecial != null && (Value)targetSpecial != "")
                {
                    switch ((string)targetSpecial)
                    {
                        case "RIOT":
                            _AddForProcessing(state, "CLEANUP_SPECIAL\\RIOT");
                            // Each cleared special queues its cleanup and sends its event card to
                            // the discard pile at once; clearing AMOK also lifts the block at
                            // Police Station.
                            ServerDeck.Discard(
                                "eventDeck",
                                ((Query)state.staticData.data["eventCards"]).Where("special", "streetRiot").First(),
                                state.state);
                            break;
                        case "JAILBREAK":
                            _AddForProcessing(state, "CLEANUP_SPECIAL\\JAILBREAK");
                            ServerDeck.Discard(
                                "eventDeck",
                                ((Query)state.staticData.data["eventCards"]).Where("special", "jailBreak").First(),
                                state.state);
                            break;
                        case "AMOK":
                            _AddForProcessing(state, "CLEANUP_SPECIAL\\AMOK");
                            _AddForProcessing(state, "REMOVE_SPECIAL_PREVENT_POLICE_DRAW\\Police Station");
                            ServerDeck.Discard(
                                "eventDeck",
                                ((Query)state.staticData.data["eventCards"]).Where("special", "detaineesRunAmok").First(),
                                state.state);
                            break;
                    }
                }
            }

            List<Row> committedOfficers = (List<Row>)game.Get<Group<Row>>("committedOfficers");
            foreach (Row officer in committedOfficers)
            {
                _AddForProcessing(state, "MOVE_OFFICER\\" + (int)officer.Get<Number>("index") + "\\holding");
            }

            // Three or more arrests in one bust earn the current player a donut.
            if (successes >= 3)
            {
                _AddForProcessing(state, "ADD_DONUT\\" + (string)game.Get<Row>("currentPlayer").Get<Text>("playerID") + "\\busts");
            }

            if (successes == 0)
            {
                Row player = ((Query)state.state["game"]).First().Get<Row>("currentPlayer");
                List<Text> skills = (List<Text>)player.Get<Group<Text>>("skills");
                List<Row> hand = (List<Row>)player.Get<Group<Row>>("hand");
                if (skills.Contains("rugged") && hand.Count != 0)
                {
                    _AddForProcessing(state, "SET_RUGGED_PLAYER\\" + (string)player.Get<Text>("playerID"));
                    _AddForProcessing(state, "PHASE\\rugged_choice");
                    _WaitForUserInput(state);
                }
                else
                {
                    _GoToHospital(state, "busts", player);
                }
            }

            if (successes == startPunksInHood)
            {
                List<Row> activeGangs = ((Query)state.state["activeGangs"]).Get();
                foreach (Row gang in activeGangs)
                {
                    if ((Value)bustHood == (Value)gang.Get<Number>("hood"))
                    {
                        Row gangCard = gang.Get<Row>("gangCard");
                        ServerDeck.Discard("gangDeck", gangCard, state.state);
                        // The gang card goes to the discard pile, then the gang deck takes its
                        // discards back and is reshuffled at once.
                        ServerDeck.AddDiscardsAndReshuffle("gangDeck", state.state);
                        _AddForProcessing(state, "REMOVE_GANG\\" + (int)gangCard.Get<Number>("index"));
                    }
                }
            }

            _AddForProcessing(state, "SET_ACTION_TAKEN\\bustpunks");
            _AddForProcessing(state, "PHASE\\action");
        }

        /// <summary>
        /// Passes the turn to the next player in players order. After the last player it wraps to
        /// the first and queues NEW_DAY. From date 15 on, the murderer's hood is 21 minus the date:
        /// 15 gives 6, 20 gives 1, and 21 gives 0, which ends the game as escaped. Unless the game
        /// is over, the next turn is set up.
        /// </summary>
        private void _NewTurn(
            GameState state)
        {
            Row currentPlayer = ((Query)state.state["game"]).First().Get<Row>("currentPlayer");
            List<Row> players = ((Query)state.state["players"]).Get();
            Row nextPlayer = null;
            // The date is read before NEW_DAY takes effect, so it is the day that is ending.
            int date = (int)((Query)state.state["game"]).First().Get<Number>("date");
            bool escaped = false;
            int position = 0;
            foreach (Row player in players)
            {
                // Players are matched by reference with the stored currentPlayer row.
                if ((object)player == (object)currentPlayer)
                {
                    if (position == players.Count - 1)
                    {
                        nextPlayer = players[0];
                        _AddForProcessing(state, "NEW_DAY");
                        if (date >= 15)
                        {
                            int murdererHood = 21 - date;
                            if (murdererHood == 0)
                            {
                                _AddForProcessing(state, "GAME_OVER\\escaped");
                                escaped = true;
                                _AddForProcessing(state, "PHASE\\gameover");
                            }
                            else
                            {
                                _AddForProcessing(state, "MURDERER_HOOD\\" + murdererHood);
                            }
                        }
                    }
                    else
                    {
                        nextPlayer = players[position + 1];
                    }
                }
                position++;
            }

            // No new turn is set up when the stored date is 22 or the murderer has escaped.
            if (date != 22 && !escaped)
            {
                _AddForProcessing(state, "CLEAR_FRESH_POLICE_CARDS");
                _AddForProcessing(state, "SET_PLAYER_TURN\\" + (string)nextPlayer.Get<Text>("playerID"));
                _AddForProcessing(state, "PHASE\\premoveSkills");
                // These skill hooks may add wait markers, so PHASE\move stays held until their
                // choices are made.
                _ClueIfGutFeeling(state, nextPlayer);
                _CircumstanceIfInsightful(state, nextPlayer);
                foreach (Row player in players)
                {
                    List<Row> startingHand = (List<Row>)player.Get<Group<Row>>("startingHand");
                    List<Row> hand = (List<Row>)player.Get<Group<Row>>("hand");
                    foreach (Row card in hand)
                    {
                        // Cards in a player's hand that are not in that player's startingHand are
                        // moved to the playable hand at the start of the next turn.
                        if (!startingHand.Contains(card))
                        {
                            _AddForProcessing(state, "MOVE_CARD_TO_PLAYABLE_HAND\\" + (string)player.Get<Text>("playerID") + "\\" + (int)card.Get<Number>("index"));
                        }
                    }
                }
                _AddForProcessing(state, "PHASE\\move");
            }
        }

        /// <summary>
        /// Discards one card during a forced discard. The card leaves for the discard pile at once,
        /// and its events are inserted ahead of the wait marker. discardsRemaining is read before
        /// REDUCE_DISCARD_REQUIREMENT applies: for FORCE_DISCARD\2 the first call sees 2 and keeps
        /// waiting, the second sees 1 and completes the wait.
        /// </summary>
        private void _DiscardFromHand(
            GameState state,
            int index)
        {
            Row game = ((Query)state.state["game"]).First();
            Row card = ((Query)state.staticData.data["policeCards"]).Where("index", index).First();
            ServerDeck.Discard("policeDeck", card, state.state);
            _AddForProcessingAsUserInput(state, "DISCARD_POLICECARD\\" + index);
            _AddForProcessingAsUserInput(state, "REDUCE_DISCARD_REQUIREMENT");
            if ((float)game.Get<Number>("discardsRemaining") > 1.0f)
            {
                _AddForProcessingAsUserInput(state, "ACTION_COMPLETE");
            }
            else
            {
                _UserInputComplete(state);
            }
        }

        /// <summary>
        /// Grants an emergency's reward. A noReward gang blocks the whole reward and returns before
        /// the action phase is queued. A stolenGoods circumstance adds a police card and
        /// insiderKnowledge a clue peek. With an alternate reward list the player chooses: only the
        /// first entry of each list is shown, and _ChooseReward grants the full chosen list.
        /// </summary>
        private void _EmergencyReward(
            GameState state,
            Row currentEmergency)
        {
            if (((Query)state.state["activeGangs"]).Where("type", "noReward").First() != null)
            {
                _AddForProcessing(state, "GANG_PREVENTS_REWARD\\sucker!");
                return;
            }

            Row circumstance = currentEmergency.Get<Row>("circumstance");
            if (circumstance != null)
            {
                string circumstanceType = (string)circumstance.Get<Text>("type");
                if (circumstanceType == "stolenGoods")
                {
                    _DrawPoliceCard(state, false, false, "reward");
                }
                else if (circumstanceType == "insiderKnowledge")
                {
                    _Clue2(state, false, "insiderKnowledge");
                }
            }

            Row card = currentEmergency.Get<Row>("card");
            List<Text> rewards = (List<Text>)card.Get<Group<Text>>("reward");
            // Without an alternateReward group the primary rewards are granted straight away,
            // appended to the queue.
            if ((Value)card.Get<Group>("alternateReward") == null)
            {
                _Reward(state, rewards, false);
            }
            else
            {
                List<Text> alternateRewards = (List<Text>)card.Get<Group<Text>>("alternateReward");
                _AddForProcessing(state, "CHOOSE_REWARD\\A\\" + (string)rewards[0]);
                _AddForProcessing(state, "CHOOSE_REWARD\\B\\" + (string)alternateRewards[0]);
                _AddForProcessing(state, "PHASE\\chooseReward");
                // The wait holds PHASE\action below until the reward choice is answered.
                _WaitForUserInput(state);
            }
            _AddForProcessing(state, "PHASE\\action");
        }

        /// <summary>
        /// Grants each listed reward in order, so a list with two donut entries gives two ADD_DONUT
        /// events. Names outside the five handled cases are skipped. With asUserInput true every
        /// event is inserted before the first wait marker instead of appended.
        /// </summary>
        private void _Reward(
            GameState state,
            List<Text> rewards,
            bool asUserInput)
        {
            foreach (Text reward in rewards)
            {
                switch ((string)reward)
                {
                    case "donut":
                        {
                            string donutEvent = "ADD_DONUT\\" + (string)((Query)state.state["game"]).First().Get<Row>("currentPlayer").Get<Text>("playerID") + "\\reward";
                            if (asUserInput)
                            {
                                _AddForProcessingAsUserInput(state, donutEvent);
                            }
                            else
                            {
                                _AddForProcessing(state, donutEvent);
                            }
                        }
                        break;

                    case "peek":
                        _PeekEvent(state, asUserInput);
                        break;

                    case "clue":
                        _Clue2(state, asUserInput, "reward");
                        break;

                    case "noevent":
                        if (asUserInput)
                        {
                            _AddForProcessingAsUserInput(state, "NO_EVENT_DRAW");
                        }
                        else
                        {
                            _AddForProcessing(state, "NO_EVENT_DRAW");
                        }
                        break;

                    case "police":
                        _DrawPoliceCard(state, false, asUserInput, "reward");
                        break;
                }
            }
        }

        /// <summary>
        /// Reads the top event card by drawing it and handing it to PlaceOnTop, then asks whether
        /// to leave or bury it and waits. _LeaveEvent or _BuryEvent answers the prompt.
        /// </summary>
        private void _PeekEvent(GameState state, bool asUserInput)
        {
            Row card = ServerDeck.Draw("eventDeck", state.state);
            ServerDeck.PlaceOnTop("eventDeck", card, state.state);
            if (asUserInput)
            {
                _AddForProcessingAsUserInput(state, "PEEK_EVENT\\" + (int)card.Get<Number>("index"));
                _AddForProcessingAsUserInput(state, "PHASE\\eventLeaveOrBury");
                _WaitForUserInputAsUserInput(state);
            }
            else
            {
                _AddForProcessing(state, "PEEK_EVENT\\" + (int)card.Get<Number>("index"));
                _AddForProcessing(state, "PHASE\\eventLeaveOrBury");
                _WaitForUserInput(state);
            }
        }

        /// <summary>
        /// Leaves the peeked card on top and only removes the wait marker.
        /// </summary>
        private void _LeaveEvent(GameState state)
        {
            _UserInputComplete(state);
        }

        /// <summary>
        /// Draws the peeked top card, buries it, then completes the wait.
        /// </summary>
        private void _BuryEvent(GameState state)
        {
            Row card = ServerDeck.Draw("eventDeck", state.state);
            ServerDeck.Bury("eventDeck", card, state.state);
            _UserInputComplete(state);
        }

        /// <summary>
        /// Leaves the peeked card on top. The choice and a new draw are appended behind the
        /// intuition wait, and completing that wait releases them.
        /// </summary>
        private void _Choice_Intuition_Leave(GameState state)
        {
            _AddForProcessing(state, "CHOICE_INTUITION_MADE");
            _AddForProcessing(state, "server_DRAW_EVENT");
            _UserInputComplete(state);
        }

        /// <summary>
        /// Buries the peeked top card first, so the draw that follows takes the card beneath it.
        /// </summary>
        private void _Choice_Intuition_Bury(GameState state)
        {
            Row card = ServerDeck.Draw("eventDeck", state.state);
            ServerDeck.Bury("eventDeck", card, state.state);
            _AddForProcessing(state, "CHOICE_INTUITION_MADE");
            _AddForProcessing(state, "server_DRAW_EVENT");
            _UserInputComplete(state);
        }

        /// <summary>
        /// Draws the two cards shown by _ChooseCircumstance, buries the chosen one and puts the
        /// other back on top.
        /// </summary>
        private void _Choice_Insightful_Bury(GameState state, bool buryA)
        {
            Row cardA = ServerDeck.Draw("circumstanceDeck", state.state);
            Row cardB = ServerDeck.Draw("circumstanceDeck", state.state);
            if (buryA)
            {
                ServerDeck.Bury("circumstanceDeck", cardA, state.state);
                ServerDeck.PlaceOnTop("circumstanceDeck", cardB, state.state);
            }
            else
            {
                ServerDeck.Bury("circumstanceDeck", cardB, state.state);
                ServerDeck.PlaceOnTop("circumstanceDeck", cardA, state.state);
            }
            _AddForProcessing(state, "CHOICE_INSIGHTFUL_MADE");
            _UserInputComplete(state);
        }

        /// <summary>
        /// Shows the top two circumstance cards as A and B and waits for the insightful choice. If
        /// A empties the deck, the discards are reshuffled in before B is drawn. Placing B back on
        /// top first and A last keeps A on top, matching the draw order _Choice_Insightful_Bury
        /// expects.
        /// </summary>
        private void _ChooseCircumstance(GameState state)
        {
            Row cardA = ServerDeck.Draw("circumstanceDeck", state.state);
            if (ServerDeck.CountCards("circumstanceDeck", state.state) == 0)
            {
                ServerDeck.AddDiscardsAndReshuffle("circumstanceDeck", state.state);
            }
            Row cardB = ServerDeck.Draw("circumstanceDeck", state.state);
            _AddForProcessing(state, "CIRCUMSTANCE_PEEK_EVENT\\A\\" + (int)cardA.Get<Number>("index"));
            _AddForProcessing(state, "CIRCUMSTANCE_PEEK_EVENT\\B\\" + (int)cardB.Get<Number>("index"));
            ServerDeck.PlaceOnTop("circumstanceDeck", cardB, state.state);
            ServerDeck.PlaceOnTop("circumstanceDeck", cardA, state.state);
            _AddForProcessing(state, "PHASE\\insightful_choice");
            _WaitForUserInput(state);
        }

        /// <summary>
        /// Records where the clue peek came from, raises the deck choice and waits; _ChoosePeekDeck
        /// or _CancelPeekDeck ends the wait.
        /// </summary>
        private void _Clue2(GameState state, bool asUserInput, string context)
        {
            if (asUserInput)
            {
                _AddForProcessingAsUserInput(state, "PEEK_INVESTIGATE_CONTEXT\\" + context);
                _AddForProcessingAsUserInput(state, "PHASE\\chooseInvestigationDeck");
                _WaitForUserInputAsUserInput(state);
            }
            else
            {
                _AddForProcessing(state, "PEEK_INVESTIGATE_CONTEXT\\" + context);
                _AddForProcessing(state, "PHASE\\chooseInvestigationDeck");
                _WaitForUserInput(state);
            }
        }

        /// <summary>
        /// Plays a perspective card on one clue deck. The card stored earlier as
        /// perspectiveCardUsedIndex is discarded, then up to three cards are drawn depending on the
        /// deck size and put back with the good ones on top. For bad, good1, good2 the top becomes
        /// good2, good1, bad. The good count and known status before and after are reported, then
        /// the player is asked whether to reshuffle.
        /// </summary>
        private void _ChoosePerspectiveDeck(GameState state, string deck)
        {
            Row game = ((Query)state.state["game"]).First();
            int usedCardIndex = (int)game.Get<Number>("perspectiveCardUsedIndex");
            _AddForProcessing(state, "DISCARD_POLICECARD\\" + usedCardIndex);
            Row usedCard = ((Query)state.staticData.data["policeCards"]).Where("index", usedCardIndex).First();
            ServerDeck.Discard("policeDeck", usedCard, state.state);

            string cardDeck = "clue_" + deck + "Deck";
            int cardsInDeck = ServerDeck.CountCards(cardDeck, state.state);
            Row secondCard = null;
            Row thirdCard = null;
            int goodCount = 0;
            string knownBefore = ServerDeck.GetKnownStatus(cardDeck, state.state);

            Row firstCard = ServerDeck.Draw(cardDeck, state.state);
            _AddForProcessing(state, "PERSPECTIVE_CARD\\0\\" + (int)firstCard.Get<Number>("index"));
            // A deck of 1 or 2 cards yields only 1 or 2 drawn cards; the missing ones stay null
            // and are skipped below.
            if (cardsInDeck > 1)
            {
                secondCard = ServerDeck.Draw(cardDeck, state.state);
                _AddForProcessing(state, "PERSPECTIVE_CARD\\1\\" + (int)secondCard.Get<Number>("index"));
            }
            if (cardsInDeck > 2)
            {
                thirdCard = ServerDeck.Draw(cardDeck, state.state);
                _AddForProcessing(state, "PERSPECTIVE_CARD\\2\\" + (int)thirdCard.Get<Number>("index"));
            }

            // Bad cards go back first, so the good ones end up on top
            if (!(bool)firstCard.Get<Bool>("isClue"))
            {
                ServerDeck.PlaceOnTop(cardDeck, firstCard, state.state);
            }
            if (secondCard != null && !(bool)secondCard.Get<Bool>("isClue"))
            {
                ServerDeck.PlaceOnTop(cardDeck, secondCard, state.state);
            }
            if (thirdCard != null && !(bool)thirdCard.Get<Bool>("isClue"))
            {
                ServerDeck.PlaceOnTop(cardDeck, thirdCard, state.state);
            }

            if ((bool)firstCard.Get<Bool>("isClue"))
            {
                goodCount++;
                ServerDeck.PlaceOnTop(cardDeck, firstCard, state.state);
            }
            if (secondCard != null && (bool)secondCard.Get<Bool>("isClue"))
            {
                goodCount++;
                ServerDeck.PlaceOnTop(cardDeck, secondCard, state.state);
            }
            if (thirdCard != null && (bool)thirdCard.Get<Bool>("isClue"))
            {
                goodCount++;
                ServerDeck.PlaceOnTop(cardDeck, thirdCard, state.state);
            }

            string knownAfter = ServerDeck.GetKnownStatus(cardDeck, state.state);
            _AddForProcessing(state, "KNOWN_DECK\\" + deck + "\\" + knownAfter);
            _AddForProcessing(state, "PERSPECTIVE_RESULT_GOODCOUNT\\" + goodCount);
            _AddForProcessing(state, "SET_PERSPECTIVE_DECK\\" + deck + "\\" + knownBefore);
            _AddForProcessing(state, "PHASE\\reshufflePerspectiveDeckYesNo");
        }

        /// <summary>
        /// Returns to the phase stored when the card was played; the perspective card is not
        /// discarded on this path.
        /// </summary>
        private void _CancelPerspectiveDeck(GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            _AddForProcessing(state, "PHASE\\" + (string)game.Get<Text>("previousPhase"));
        }

        /// <summary>
        /// Shuffles the deck chosen by the perspective card. SHUFFLE carries the known status from
        /// before and KNOWN_DECK the status after, then play returns to the stored phase.
        /// </summary>
        private void _ReshufflePerspectiveDeckYes(GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            string deck = (string)game.Get<Text>("perspectiveDeck");
            string cardDeck = "clue_" + deck + "Deck";
            string knownStatus = ServerDeck.GetKnownStatus(cardDeck, state.state);
            _AddForProcessing(state, "DID_SHUFFLE_PERSPECTIVE_DECK");
            _AddForProcessing(state, "SHUFFLE\\" + deck + "\\" + knownStatus);
            ServerDeck.ShuffleDeck(cardDeck, state.state, false);
            knownStatus = ServerDeck.GetKnownStatus(cardDeck, state.state);
            _AddForProcessing(state, "KNOWN_DECK\\" + deck + "\\" + knownStatus);
            _AddForProcessing(state, "PHASE\\" + (string)game.Get<Text>("previousPhase"));
        }

        /// <summary>
        /// Keeps the arranged order and returns to the phase stored when the card was played.
        /// </summary>
        private void _ReshufflePerspectiveDeckNo(GameState state)
        {
            _AddForProcessing(state, "DID_NOT_SHUFFLE_PERSPECTIVE_DECK");
            Row game = ((Query)state.state["game"]).First();
            _AddForProcessing(state, "PHASE\\" + (string)game.Get<Text>("previousPhase"));
        }

        /// <summary>
        /// Peeks at the top two cards of a clue deck. The result word is built from which are
        /// clues, and a good card goes back on top while the other is buried: card1 returns on top
        /// unless only card2 is good. Two bad cards leave card1 on top and bury card2. CLUE_PEEK
        /// goes in before the wait marker; the rest is appended behind it, and completing the wait
        /// releases everything.
        /// </summary>
        private void _ChoosePeekDeck(GameState state, string deck)
        {
            string context = (string)((Query)state.state["game"]).First().Get<Text>("peekInvestigateContext");
            string cardDeck = "clue_" + deck + "Deck";
            string knownBefore = ServerDeck.GetKnownStatus(cardDeck, state.state);
            Row card1 = ServerDeck.Draw(cardDeck, state.state);
            // With one card left, Draw finds no second card and returns null; -1 stands for it in
            // CLUE_PEEK.
            Row card2 = ServerDeck.Draw(cardDeck, state.state);
            bool card1Good = (bool)card1.Get<Bool>("isClue");
            // A missing second card counts as not a clue, so with one card left the result is
            // either card1good or bothbad.
            bool card2Good = card2 != null && (bool)card2.Get<Bool>("isClue");

            string result;
            if (card1Good && card2Good)
            {
                result = "bothgood";
            }
            else if (!card1Good && !card2Good)
            {
                result = "bothbad";
            }
            else if (card1Good)
            {
                result = "card1good";
            }
            else
            {
                result = "card2good";
            }

            // Inserted ahead of the first marker, so this event comes out before anything held
            // since the wait began.
            _AddForProcessingAsUserInput(state, "CLUE_PEEK\\" + result + "\\"
                + (int)card1.Get<Number>("index") + "\\" + (card2 != null ? (int)card2.Get<Number>("index") : -1) + "\\" + context);
            if (result == "card2good")
            {
                ServerDeck.PlaceOnTop(cardDeck, card2, state.state);
                ServerDeck.Bury(cardDeck, card1, state.state);
            }
            else
            {
                ServerDeck.PlaceOnTop(cardDeck, card1, state.state);
                if (card2 != null)
                {
                    ServerDeck.Bury(cardDeck, card2, state.state);
                }
            }

            _AddForProcessing(state, "SET_PEEK_DECK\\" + deck + "\\" + context);
            string knownAfter = ServerDeck.GetKnownStatus(cardDeck, state.state);
            _AddForProcessing(state, "KNOWN_DECK\\" + deck + "\\" + knownAfter);
            _AddForProcessing(state, "CLUE_PEEK_KNOWN_VALUES\\" + knownAfter + "\\" + context);
            _AddForProcessing(state, "PEEKED_AT_CLUE_DECK\\" + knownBefore + "\\" + context);
            _UserInputComplete(state);
        }

        /// <summary>
        /// Ends the peek wait without touching the deck.
        /// </summary>
        private void _CancelPeekDeck(GameState state)
        {
            _UserInputComplete(state);
        }

        /// <summary>
        /// Grants the chosen reward list of the targeted emergency, inserting its events ahead of
        /// the wait marker, then removes the first wait marker in the queue.
        /// </summary>
        private void _ChooseReward(GameState state, bool chosePrimary)
        {
            Row targetEmergency = ((Query)state.state["game"]).First().Get<Row>("targetEmergency");
            Row card = targetEmergency.Get<Row>("card");
            if (chosePrimary)
            {
                _Reward(state, (List<Text>)card.Get<Group<Text>>("reward"), true);
            }
            else
            {
                _Reward(state, (List<Text>)card.Get<Group<Text>>("alternateReward"), true);
            }
            _UserInputComplete(state);
        }

        /// <summary>
        /// Assigns a police character to a player during setup; the trailing CHOOSE_POLICE\ has an
        /// empty argument.
        /// </summary>
        private void _ChoosePolice(GameState state, string playerID, string policeID)
        {
            _AddForProcessing(state, "SET_POLICE\\" + playerID + "\\" + policeID);
            _AddForProcessing(state, "CHOOSE_POLICE\\");
        }

        /// <summary>
        /// Clears a player's police choice during setup.
        /// </summary>
        private void _UnchoosePolice(GameState state, string playerID)
        {
            _AddForProcessing(state, "CLEAR_POLICE\\" + playerID);
            _AddForProcessing(state, "CHOOSE_POLICE\\");
        }

        /// <summary>
        /// Starts play with the same sequence as the end of _NewTurn for the first current player:
        /// premoveSkills, the gut feeling and insightful hooks, then the move phase, but without
        /// moving any hand cards.
        /// </summary>
        private void _BeginGame(GameState state)
        {
            _AddForProcessing(state, "PHASE\\premoveSkills");
            _ClueIfGutFeeling(state, ((Query)state.state["game"]).First().Get<Row>("currentPlayer"));
            _CircumstanceIfInsightful(state, ((Query)state.state["game"]).First().Get<Row>("currentPlayer"));
            _AddForProcessing(state, "PHASE\\move");
        }

        /// <summary>
        /// With the gutfeeling skill, a clue peek is offered at the start of the turn; it adds a
        /// wait marker, so later setup events wait for it.
        /// </summary>
        private void _ClueIfGutFeeling(GameState state, Row player)
        {
            List<Text> skills = (List<Text>)player.Get<Group<Text>>("skills");
            if (skills.Contains("gutfeeling"))
            {
                _AddForProcessing(state, "SKILL_GUT_FEELING");
                _Clue2(state, false, "gutFeeling");
            }
        }

        /// <summary>
        /// With the insightful skill, the top two circumstance cards are shown. If gut feeling also
        /// applies, this second prompt sits behind the first wait marker and comes out once that
        /// wait completes.
        /// </summary>
        private void _CircumstanceIfInsightful(GameState state, Row player)
        {
            List<Text> skills = (List<Text>)player.Get<Group<Text>>("skills");
            if (skills.Contains("insightful"))
            {
                _AddForProcessing(state, "SKILL_INSIGHTFUL");
                _ChooseCircumstance(state);
            }
        }

        /// <summary>
        /// Pays for the transfer with four forced discards, or with one donut plus one discard. For
        /// the donut route a donut is committed first if none is, then exactly one is used. The
        /// wait holds the transfer event and PHASE\move until the discards are done.
        /// </summary>
        private void _Transfer(GameState state, string paymentMethod)
        {
            Row game = ((Query)state.state["game"]).First();
            if (paymentMethod == "4POLICE")
            {
                _AddForProcessing(state, "FORCE_DISCARD\\4\\" + (string)game.Get<Row>("currentPlayer").Get<Text>("playerID"));
                _AddForProcessing(state, "PHASE\\discardTransfer");
                _WaitForUserInput(state);
            }
            else
            {
                int committedDonuts = (int)game.Get<Number>("committedDonuts");
                if (committedDonuts == 0)
                {
                    _AddForProcessing(state, "COMMIT_DONUT");
                }
                _AddForProcessing(state, "USE_UP_COMMITTED_DONUTS\\1");
                _AddForProcessing(state, "FORCE_DISCARD\\1\\" + (string)game.Get<Row>("currentPlayer").Get<Text>("playerID"));
                _AddForProcessing(state, "PHASE\\discardTransfer");
                _WaitForUserInput(state);
            }
            _AddForProcessing(state, "TRANSFER_KINNEY");
            _AddForProcessing(state, "PHASE\\move");
        }

        /// <summary>
        /// Commits the SWAT team; _SecondHalfOfEmergency queues USE_SWAT when swatCommitted is set.
        /// </summary>
        private void _CommitSwatTeam(GameState state)
        {
            _AddForProcessing(state, "COMMIT_SWAT_TEAM");
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Uncommits the SWAT team; _CancelEmergency queues the same event when an emergency is
        /// abandoned.
        /// </summary>
        private void _UncommitSwatTeam(GameState state)
        {
            _AddForProcessing(state, "UNCOMMIT_SWAT_TEAM");
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Injures the given player: INJURED, a teleport to colfax3 and then discards. A tough
        /// player discards nothing. Anyone else discards up to two cards: 5 in hand gives 2, 1
        /// gives 1, and 0 queues DISCARD_NOTHINGTODISCARD with no wait.
        /// </summary>
        private void _GoToHospital(GameState state, string reason, Row player)
        {
            List<Text> skills = (List<Text>)player.Get<Group<Text>>("skills");
            List<Row> hand = (List<Row>)player.Get<Group<Row>>("hand");
            string playerID = (string)player.Get<Text>("playerID");
            _AddForProcessing(state, "INJURED\\" + playerID + "\\" + reason);
            _AddForProcessing(state, "TELEPORT\\" + playerID + "\\colfax3");
            if (!skills.Contains("tough"))
            {
                int discards = hand.Count > 2 ? 2 : hand.Count;
                if (discards > 0)
                {
                    _AddForProcessing(state, "FORCE_DISCARD\\" + discards + "\\" + playerID);
                    _AddForProcessing(state, "PHASE\\discardInjury");
                    _WaitForUserInput(state);
                }
                else
                {
                    _AddForProcessing(state, "DISCARD_NOTHINGTODISCARD");
                }
            }
            else
            {
                _AddForProcessing(state, "SKILL_TOUGH");
            }
        }

        private void _AirSupport_DontPunkPlacementReroll(GameState state)
        {
            _AddForProcessing(state, "server_TEST_FOR_GANGS");
        }

        /// <summary>
        /// Spends an air support card to reroll chosen punk placements. pattern selects positions
        /// in recentPunkPlacement by the digits 1, 2 and 3, so "13" rerolls the first and third.
        /// Each reroll removes the punk and places a new random one. The check then runs again, so
        /// another card can be spent on a further reroll.
        /// </summary>
        private void _AirSupport_DoPunkPlacementReroll(GameState state, int cardIndex, string pattern)
        {
            _AddForProcessing(state, "CLEAR_REVERSIBLE_PUNKS");
            Row card = ((Query)state.staticData.data["policeCards"]).Where("index", cardIndex).First();
            ServerDeck.Discard("policeDeck", card, state.state);
            _AddForProcessing(state, "DISCARD_POLICECARD\\" + cardIndex);
            List<Number> placement = (List<Number>)((Query)state.state["game"]).First().Get<Group<Number>>("recentPunkPlacement");
            if (pattern.Contains("1"))
            {
                _RerollHood(state, (int)placement[0]);
            }
            if (pattern.Contains("2"))
            {
                _RerollHood(state, (int)placement[1]);
            }
            if (pattern.Contains("3"))
            {
                _RerollHood(state, (int)placement[2]);
            }
            _AddForProcessing(state, "server_CHECK_FOR_REROLLPUNKS_AIR_SUPPORT");
        }

        /// <summary>
        /// Removes one punk from the hood, and a second when that hood also received the gang bonus
        /// punk, then places one new random punk without the punk limit check.
        /// </summary>
        private void _RerollHood(GameState state, int hood)
        {
            _AddForProcessing(state, "BUST_SUCCESS\\" + hood);
            if ((Value)((Query)state.state["game"]).First().Get<Number>("recentBonusPunkHood") == (Value)hood)
            {
                _AddForProcessing(state, "BUST_SUCCESS\\" + hood);
            }
            _AddPunks(state, 1, true, false, -1);
        }

        /// <summary>
        /// Declines air support and finishes the emergency with the stored failure.
        /// </summary>
        private void _AirSupport_DontEmergency(GameState state)
        {
            _AddForProcessing(state, "DID_NOT_AIRSUPPORT_HANDLE_EMERGENCY");
            _AddForProcessing(state, "server_SECOND_HALF_OF_EMERGENCY");
        }

        /// <summary>
        /// Spends an air support card to reroll a failed emergency. It rolls up to three times,
        /// never more than the original attempts: 5 attempts give 3 rerolls, 2 give 2. A success
        /// goes to the second half; another failure re-offers air support, so several cards can be
        /// spent one after another.
        /// </summary>
        private void _AirSupport_DoEmergency(GameState state, int cardIndex)
        {
            Row card = ((Query)state.staticData.data["policeCards"]).Where("index", cardIndex).First();
            ServerDeck.Discard("policeDeck", card, state.state);
            _AddForProcessing(state, "DISCARD_POLICECARD\\" + cardIndex);

            Row game = ((Query)state.state["game"]).First();
            Row currentEmergency = game.Get<Row>("airSupport_currentEmergency");
            int attempts = (int)game.Get<Number>("airSupport_attempts");
            int chance = (int)game.Get<Number>("airSupport_chance");
            int rerolls = 3;
            if (attempts < rerolls)
            {
                rerolls = attempts;
            }

            bool success = false;
            for (int i = 0; i < rerolls; i++)
            {
                int rand_num = rng.Next(1, 7);
                _AddForProcessing(state, "DIE_ROLL\\" + rand_num + "\\emergency");
                if (rand_num >= chance)
                {
                    _AddForProcessing(state, "EMERGENCY_SUCCESS");
                    success = true;
                    break;
                }
                _AddForProcessing(state, "EMERGENCY_FAIL");
            }

            // The stored attempts and chance are written back unchanged, so a further reroll uses
            // the same limits.
            game["airSupport_currentEmergency"] = (Value)currentEmergency;
            game["airSupport_success"] = (Value)success;
            game["airSupport_attempts"] = (Value)attempts;
            game["airSupport_chance"] = (Value)chance;

            _AddForProcessing(state, "DID_AIRSUPPORT_HANDLE_EMERGENCY");
            if (!success)
            {
                _AddForProcessing(state, "server_CHECK_FOR_EMERGENCY_AIR_SUPPORT");
            }
            else
            {
                _AddForProcessing(state, "server_SECOND_HALF_OF_EMERGENCY");
            }
        }

        /// <summary>
        /// Declines air support and finishes the bust with the stored results.
        /// </summary>
        private void _AirSupport_DontBustPunks(GameState state)
        {
            _AddForProcessing(state, "DID_NOT_AIRSUPPORT_BUST_PUNKS");
            _AddForProcessing(state, "server_SECOND_HALF_OF_BUST_PUNKS");
        }

        /// <summary>
        /// Spends an air support card to reroll failed arrests. Rerolls are capped at three and at
        /// the stored failures: 4 failures give 3 rerolls. The failure count then restarts so it
        /// counts only these rerolls, while successes keep adding up. Air support is offered again
        /// while targets remain and a reroll failed.
        /// </summary>
        private void _AirSupport_DoBustPunks(GameState state, int cardIndex)
        {
            Row card = ((Query)state.staticData.data["policeCards"]).Where("index", cardIndex).First();
            ServerDeck.Discard("policeDeck", card, state.state);
            _AddForProcessing(state, "DISCARD_POLICECARD\\" + cardIndex);

            Row game = ((Query)state.state["game"]).First();
            int successes = (int)game.Get<Number>("airsupport_successes");
            int startPunksInHood = (int)game.Get<Number>("airsupport_startPunksInHood");
            int bustHood = (int)game.Get<Number>("airsupport_bustHood");
            int failures = (int)game.Get<Number>("airsupport_failures");
            Text specialType = game.Get<Text>("airsupport_specialType");
            int remainingPunks = (int)game.Get<Number>("airsupport_remainingPunks");
            int arrestChance = (int)game.Get<Number>("airsupport_arrestChance");

            int rerolls = 3;
            if (rerolls > failures)
            {
                rerolls = failures;
            }
            failures = 0;

            bool targetIsHood = (Value)specialType == null || (Value)specialType == "";
            for (int i = 0; i < rerolls; i++)
            {
                if (remainingPunks == 0)
                {
                    break;
                }
                int roll = rng.Next(1, 7);
                _AddForProcessing(state, "DIE_ROLL\\" + roll + "\\arrest");
                bool arrested = roll >= arrestChance;
                string target = targetIsHood ? bustHood.ToString() : (string)specialType;
                if (arrested)
                {
                    _AddForProcessing(state, "BUST_SUCCESS\\" + target);
                    successes++;
                    remainingPunks--;
                }
                else
                {
                    _AddForProcessing(state, "BUST_FAILURE\\" + target);
                    failures++;
                }
            }

            game["airsupport_successes"] = (Value)successes;
            game["airsupport_failures"] = (Value)failures;
            game["airsupport_startPunksInHood"] = (Value)startPunksInHood;
            game["airsupport_bustHood"] = (Value)bustHood;
            game["airsupport_specialType"] = (Value)specialType;
            game["airsupport_bustSpecial"] = (Value)bustHood;
            game["airsupport_remainingPunks"] = (Value)remainingPunks;
            game["airsupport_arrestChance"] = (Value)arrestChance;

            _AddForProcessing(state, "DID_AIRSUPPORT_BUST_PUNKS");
            if (successes < startPunksInHood && failures > 0)
            {
                _AddForProcessing(state, "server_CHECK_FOR_BUSTPUNKS_AIR_SUPPORT");
            }
            else
            {
                _AddForProcessing(state, "server_SECOND_HALF_OF_BUST_PUNKS");
            }
        }

        /// <summary>
        /// Loads the parked bust results and finishes the bust; this is the step every bust path
        /// ends in.
        /// </summary>
        private void _ServerSecondHalfOfBustPunks(GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            int successes = (int)game.Get<Number>("airsupport_successes");
            int startPunksInHood = (int)game.Get<Number>("airsupport_startPunksInHood");
            int bustHood = (int)game.Get<Number>("airsupport_bustHood");
            _SecondHalfOfBustPunks(state, successes, startPunksInHood, bustHood);
        }

        /// <summary>
        /// Loads the parked emergency results and finishes the emergency.
        /// </summary>
        private void _ServerSecondHalfOfEmergency(GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            Row currentEmergency = game.Get<Row>("airSupport_currentEmergency");
            bool success = (bool)game.Get<Bool>("airSupport_success");
            _SecondHalfOfEmergency(state, currentEmergency, success);
        }

        /// <summary>
        /// Adds a player to the request-assistance group; the action stays open for more choices.
        /// </summary>
        private void _ChooseRequestAssistancePlayer(GameState state, string playerID)
        {
            _AddForProcessing(state, "ADD_REQUEST_ASSISTANCE_PLAYER\\" + playerID);
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Removes a player from the request-assistance group.
        /// </summary>
        private void _UnchooseRequestAssistancePlayer(GameState state, string playerID)
        {
            _AddForProcessing(state, "REMOVE_REQUEST_ASSISTANCE_PLAYER\\" + playerID);
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Discards the committed request-assistance card, moves every chosen player onto the
        /// current player's street and returns to the stored phase. The gas leak test follows the
        /// moves, since they can bring players to the leak.
        /// </summary>
        private void _CompleteRequestAssistance(GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            Row card = game.Get<Row>("requestAssistanceCardCommitted");
            ServerDeck.Discard("policeDeck", card, state.state);
            _AddForProcessing(state, "DISCARD_POLICECARD\\" + (int)card.Get<Number>("index"));
            List<Row> assistingPlayers = (List<Row>)game.Get<Group<Row>>("requestAssistancePlayers");
            string street = (string)game.Get<Row>("currentPlayer").Get<Row>("street").Get<Text>("name");
            foreach (Row player in assistingPlayers)
            {
                _AddForProcessing(state, "MOVE\\" + (string)player.Get<Text>("playerID") + "\\" + street);
            }
            _AddForProcessing(state, "server_TEST_FOR_GAS_LEAK_SOLVED");
            _AddForProcessing(state, "PHASE\\" + (string)game.Get<Text>("previousPhase"));
        }

        /// <summary>
        /// Returns to the stored phase without discarding the card or moving anyone.
        /// </summary>
        private void _CancelRequestAssistance(GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            _AddForProcessing(state, "PHASE\\" + (string)game.Get<Text>("previousPhase"));
        }

        /// <summary>
        /// Dispatches a played police card by its static type; a type not listed here queues
        /// nothing.
        /// </summary>
        private void _PlayPoliceCard(GameState state, int cardIndex)
        {
            Row card = ((Query)state.staticData.data["policeCards"]).Where("index", cardIndex).First();
            switch ((string)card.Get<Text>("type"))
            {
                case "allocateResources":
                    _Card_AllocateResources(state, cardIndex);
                    break;
                case "perspective":
                    _Card_Perspective(state, cardIndex);
                    break;
                case "donut":
                    _Card_Donut(state, cardIndex);
                    break;
                case "requestassistance":
                    _Card_RequestAssistance(state, cardIndex);
                    break;
                case "stakeout":
                    _Card_Stakeout(state, cardIndex);
                    break;
                case "officerassistance":
                    _Card_OfficerAssistance(state, cardIndex);
                    break;
                case "surveillance":
                    _Card_Surveillance(state, cardIndex);
                    break;
            }
        }

        /// <summary>
        /// Discards the played card and draws 4 cards, or 8 with organized, into the allocation
        /// pool, refilling the police deck whenever it runs empty. The phase in force is stored
        /// first so _AllocateResource can return to it.
        /// </summary>
        private void _Card_AllocateResources(GameState state, int cardIndexUsed)
        {
            Row usedCard = ((Query)state.staticData.data["policeCards"]).Where("index", cardIndexUsed).First();
            ServerDeck.Discard("policeDeck", usedCard, state.state);
            _AddForProcessing(state, "DISCARD_POLICECARD\\" + cardIndexUsed);
            int cardsToDraw = 4;
            List<Text> skills = (List<Text>)((Query)state.state["game"]).First().Get<Row>("currentPlayer").Get<Group<Text>>("skills");
            if (skills.Contains("organized"))
            {
                cardsToDraw = 8;
            }
            _AddForProcessing(state, "CLEAR_ALLOCATE_RESOURCES");
            _AddForProcessing(state, "STORE_PREVIOUS_PHASE");
            for (int i = 0; i < cardsToDraw; i++)
            {
                Row card = ServerDeck.Draw("policeDeck", state.state);
                _AddForProcessing(state, "ADD_ALLOCATE_RESOURCES\\" + (int)card.Get<Number>("index"));
                if (ServerDeck.CountCards("policeDeck", state.state) == 0)
                {
                    ServerDeck.AddDiscardsAndReshuffle("policeDeck", state.state);
                }
            }
            _AddForProcessing(state, "PHASE\\allocateResources");
        }

        /// <summary>
        /// Records which perspective card is in use and asks for a clue deck; the card is discarded
        /// only in _ChoosePerspectiveDeck.
        /// </summary>
        private void _Card_Perspective(GameState state, int cardIndexUsed)
        {
            _AddForProcessing(state, "STORE_PERSPECTIVE_CARD_CHOSEN\\" + cardIndexUsed);
            _AddForProcessing(state, "STORE_PREVIOUS_PHASE");
            _AddForProcessing(state, "PHASE\\choosePerspectiveDeck");
        }

        /// <summary>
        /// Discards the card and starts a donut run of two donuts, handed out one at a time through
        /// _AllocateDonut.
        /// </summary>
        private void _Card_Donut(GameState state, int cardIndexUsed)
        {
            _AddForProcessing(state, "USER_ACTION_TAKEN");
            Row usedCard = ((Query)state.staticData.data["policeCards"]).Where("index", cardIndexUsed).First();
            ServerDeck.Discard("policeDeck", usedCard, state.state);
            _AddForProcessing(state, "DISCARD_POLICECARD\\" + cardIndexUsed);
            _AddForProcessing(state, "INIT_DONUT_RUN\\2");
            _AddForProcessing(state, "STORE_PREVIOUS_PHASE");
            _AddForProcessing(state, "PHASE\\donutRun");
            _AddForProcessing(state, "SET_ACTION_TAKEN\\donutRun");
        }

        /// <summary>
        /// Stores the card and asks for assisting players; it is discarded only when the request
        /// completes.
        /// </summary>
        private void _Card_RequestAssistance(GameState state, int cardIndexUsed)
        {
            _AddForProcessing(state, "INIT_REQUEST_ASSISTANCE\\" + cardIndexUsed);
            _AddForProcessing(state, "STORE_PREVIOUS_PHASE");
            _AddForProcessing(state, "PHASE\\requestAssistance");
        }

        /// <summary>
        /// Discards the card and removes one punk from the first hood, in order 1 to 6, that is an
        /// entry of the current player's street. When that hood had exactly one punk, as read
        /// before the removal, it is now empty, so downed officers there are revived and any gang
        /// in it is removed, as in a full bust. Only one hood is affected per card.
        /// </summary>
        private void _Card_Stakeout(GameState state, int cardIndexUsed)
        {
            Row usedCard = ((Query)state.staticData.data["policeCards"]).Where("index", cardIndexUsed).First();
            ServerDeck.Discard("policeDeck", usedCard, state.state);
            _AddForProcessing(state, "DISCARD_POLICECARD\\" + cardIndexUsed);
            Row street = ((Query)state.state["game"]).First().Get<Row>("currentPlayer").Get<Row>("street");
            List<Row> entries = (List<Row>)street.Get<Group<Row>>("entries");
            for (int hood = 1; hood <= 6; hood++)
            {
                // Hood locations are found by the name "<n> Hood" in static data and matched by
                // reference against the street's entries.
                Row hoodLocation = ((Query)state.staticData.data["locations"]).Where("name", hood + " Hood").First();
                if (entries.Contains(hoodLocation))
                {
                    _AddForProcessing(state, "BUST_SUCCESS\\" + hood);
                    _AddForProcessing(state, "ACTION_COMPLETE");
                    int punksInHood = Helpers.PunksInHood(state, hood);
                    if (punksInHood == 1)
                    {
                        Row punksLocation = Helpers.GetPunksGameLocation(state.state, state.staticData.data, hood);
                        List<Row> downOfficers = ((Query)state.state["officers"]).Where("status", "down").Get();
                        bool officerRevived = false;
                        foreach (Row officer in downOfficers)
                        {
                            if ((object)officer.Get<Row>("location") == (object)punksLocation.Get<Row>("staticLocation"))
                            {
                                officerRevived = true;
                                int officerIndex = (int)officer.Get<Number>("index");
                                _AddForProcessing(state, "REVIVE_OFFICER\\" + officerIndex);
                                _AddForProcessing(state, "MOVE_OFFICER\\" + officerIndex + "\\holding");
                            }
                        }
                        if (officerRevived)
                        {
                            _AddForProcessing(state, "REMOVE_SPECIAL_PREVENT_POLICE_DRAW\\" + (string)punksLocation.Get<Row>("staticLocation").Get<Text>("name"));
                        }

                        List<Row> activeGangs = ((Query)state.state["activeGangs"]).Get();
                        foreach (Row gang in activeGangs)
                        {
                            if ((Value)hood == (Value)gang.Get<Number>("hood"))
                            {
                                Row gangCard = gang.Get<Row>("gangCard");
                                ServerDeck.Discard("gangDeck", gangCard, state.state);
                                ServerDeck.AddDiscardsAndReshuffle("gangDeck", state.state);
                                _AddForProcessing(state, "REMOVE_GANG\\" + (int)gangCard.Get<Number>("index"));
                            }
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Stores the card and opens the officer-assistance phase; officers are moved and the card
        /// discarded only in _OfficerAssistanceComplete.
        /// </summary>
        private void _Card_OfficerAssistance(GameState state, int cardIndexUsed)
        {
            _AddForProcessing(state, "INIT_OFFICER_ASSISTANCE\\" + cardIndexUsed);
            _AddForProcessing(state, "STORE_PREVIOUS_PHASE");
            _AddForProcessing(state, "PHASE\\officerAssistance");
        }

        /// <summary>
        /// Discards the card and shows the top two event cards as A and B. Putting B back first and
        /// A last keeps A on top, which the bury answers rely on.
        /// </summary>
        private void _Card_Surveillance(GameState state, int cardIndexUsed)
        {
            Row usedCard = ((Query)state.staticData.data["policeCards"]).Where("index", cardIndexUsed).First();
            ServerDeck.Discard("policeDeck", usedCard, state.state);
            _AddForProcessing(state, "DISCARD_POLICECARD\\" + cardIndexUsed);
            Row cardA = ServerDeck.Draw("eventDeck", state.state);
            Row cardB = ServerDeck.Draw("eventDeck", state.state);
            ServerDeck.PlaceOnTop("eventDeck", cardB, state.state);
            ServerDeck.PlaceOnTop("eventDeck", cardA, state.state);
            _AddForProcessing(state, "STORE_PREVIOUS_PHASE");
            _AddForProcessing(state, "SURVEILLANCE_PEEK_EVENT\\A\\" + (int)cardA.Get<Number>("index"));
            _AddForProcessing(state, "SURVEILLANCE_PEEK_EVENT\\B\\" + (int)cardB.Get<Number>("index"));
            _AddForProcessing(state, "PHASE\\surveillance_choice");
        }

        /// <summary>
        /// Draws the two peeked cards again, buries A and returns B to the top, then goes back to
        /// the stored phase.
        /// </summary>
        private void _SurveillanceBuryA(GameState state)
        {
            Row cardA = ServerDeck.Draw("eventDeck", state.state);
            Row cardB = ServerDeck.Draw("eventDeck", state.state);
            ServerDeck.Bury("eventDeck", cardA, state.state);
            ServerDeck.PlaceOnTop("eventDeck", cardB, state.state);
            Row game = ((Query)state.state["game"]).First();
            _AddForProcessing(state, "PHASE\\" + (string)game.Get<Text>("previousPhase"));
        }

        /// <summary>
        /// Keeps A on top and buries B, then goes back to the stored phase.
        /// </summary>
        private void _SurveillanceBuryB(GameState state)
        {
            Row cardA = ServerDeck.Draw("eventDeck", state.state);
            Row cardB = ServerDeck.Draw("eventDeck", state.state);
            ServerDeck.PlaceOnTop("eventDeck", cardA, state.state);
            ServerDeck.Bury("eventDeck", cardB, state.state);
            Row game = ((Query)state.state["game"]).First();
            _AddForProcessing(state, "PHASE\\" + (string)game.Get<Text>("previousPhase"));
        }

        /// <summary>
        /// Gives one donut from a donut run. unallocatedDonuts is read before ALLOCATED_DONUT
        /// applies, so 1 means this was the last: with 2 donuts the first call completes the action
        /// and the second returns to the stored phase.
        /// </summary>
        private void _AllocateDonut(GameState state, string playerID)
        {
            _AddForProcessing(state, "ADD_DONUT\\" + playerID + "\\gift");
            _AddForProcessing(state, "ALLOCATED_DONUT");
            Row game = ((Query)state.state["game"]).First();
            int unallocatedDonuts = (int)game.Get<Number>("unallocatedDonuts");
            if (unallocatedDonuts == 1)
            {
                _AddForProcessing(state, "PHASE\\" + (string)game.Get<Text>("previousPhase"));
            }
            else
            {
                _AddForProcessing(state, "ACTION_COMPLETE");
            }
        }

        /// <summary>
        /// Records a planned officer move; the moves are applied in _OfficerAssistanceComplete.
        /// </summary>
        private void _AllocateOfficer(GameState state, int officerIndex, string locationName)
        {
            _AddForProcessing(state, "ALLOCATE_OFFICER\\" + officerIndex + "\\" + locationName);
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Returns to the stored phase without moving officers or discarding the card.
        /// </summary>
        private void _CancelOfficerAssistance(GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            _AddForProcessing(state, "PHASE\\" + (string)game.Get<Text>("previousPhase"));
        }

        /// <summary>
        /// Discards the officer-assistance card and moves each officer whose
        /// officerAssistanceDestination_&lt;index&gt; field is set and not empty, then returns to
        /// the stored phase.
        /// </summary>
        private void _OfficerAssistanceComplete(GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            Row card = game.Get<Row>("officerAssistanceCardCommitted");
            ServerDeck.Discard("policeDeck", card, state.state);
            _AddForProcessing(state, "DISCARD_POLICECARD\\" + (int)card.Get<Number>("index"));
            List<Row> officers = ((Query)state.state["officers"]).Get();
            foreach (Row officer in officers)
            {
                int officerIndex = (int)officer.Get<Number>("index");
                Text destination = game.Get<Text>("officerAssistanceDestination_" + officerIndex);
                if ((Value)destination != null && (Value)destination != "")
                {
                    _AddForProcessing(state, "MOVE_OFFICER\\" + officerIndex + "\\" + (string)destination);
                }
            }
            _AddForProcessing(state, "PHASE\\" + (string)game.Get<Text>("previousPhase"));
        }

        /// <summary>
        /// Gives one pooled card to a player. The given flags are read before
        /// GIVEN_ALLOCATE_RESOURCES applies: on the first gift both are false, so the action stays
        /// open. On a later gift the rest of the pool, except the card just given, is discarded and
        /// play returns to the stored phase.
        /// </summary>
        private void _AllocateResource(GameState state, int cardIndex, string playerID)
        {
            _AddForProcessing(state, "GIVE_POLICE_CARD\\" + playerID + "\\" + cardIndex + "\\allocateResources");
            _AddForProcessing(state, "GIVEN_ALLOCATE_RESOURCES\\" + cardIndex + "\\" + playerID);
            Row game = ((Query)state.state["game"]).First();
            if ((bool)game.Get<Bool>("allocateResources_givenToSelf") || (bool)game.Get<Bool>("allocateResources_givenToOther"))
            {
                List<Row> cards = (List<Row>)((Query)state.state["game"]).First().Get<Group<Row>>("allocateResources");
                Row givenCard = ((Query)state.staticData.data["policeCards"]).Where("index", cardIndex).First();
                foreach (Row card in cards)
                {
                    if ((object)card != (object)givenCard)
                    {
                        ServerDeck.Discard("policeDeck", card, state.state);
                    }
                }
                _AddForProcessing(state, "PHASE\\" + (string)game.Get<Text>("previousPhase"));
            }
            else
            {
                _AddForProcessing(state, "ACTION_COMPLETE");
            }
        }

        /// <summary>
        /// Runs the effect named by a special event card's special field; an unknown name queues
        /// nothing.
        /// </summary>
        private void _SpecialCard(GameState state, Row card)
        {
            switch ((string)card.Get<Text>("special"))
            {
                case "optionalTraining":
                    _OptionalTraining(state);
                    break;
                case "escortVan":
                    _EscortVan(state);
                    break;
                case "dedicatedOfficer":
                    _DedicatedOfficer(state);
                    break;
                case "problemsInTheHood":
                    _ProblemsInTheHood(state);
                    break;
                case "overburdened":
                    _Overburdened(state);
                    break;
                case "crimeWave":
                    _CrimeWave(state);
                    break;
                case "jailBreak":
                    _JailBreak(state);
                    break;
                case "officerDown":
                    _OfficerDown(state);
                    break;
                case "streetRiot":
                    _StreetRiot(state);
                    break;
                case "gasLeak":
                    _GasLeak(state);
                    break;
                case "detaineesRunAmok":
                    _DetaineesRunAmok(state);
                    break;
                case "carTheft":
                    _CarTheft(state);
                    break;
            }
        }

        /// <summary>
        /// Clears every player's training choice, then opens the optional-training phase.
        /// </summary>
        private void _OptionalTraining(GameState state)
        {
            List<Row> players = ((Query)state.state["players"]).Get();
            foreach (Row player in players)
            {
                _AddForProcessing(state, "OPTIONAL_TRAINING_UNCHOOSE\\" + (string)player.Get<Text>("playerID"));
            }
            _AddForProcessing(state, "SPECIAL_OPTIONALTRAINING");
            _AddForProcessing(state, "PHASE\\optionalTraining");
        }

        /// <summary>
        /// Starts the escort van and blocks police draws under the name escortVan until an escort
        /// reaches luna in _EscortTo or _SupportEscortTo.
        /// </summary>
        private void _EscortVan(GameState state)
        {
            _AddForProcessing(state, "SPECIAL_ESCORTVAN");
            _AddForProcessing(state, "SPECIAL_PREVENT_POLICE_DRAW\\escortVan");
            _AddForProcessing(state, "server_TEST_FOR_GANGS");
        }

        /// <summary>
        /// Needs at least one officer with status alive; otherwise the special is skipped and the
        /// gang test follows.
        /// </summary>
        private void _DedicatedOfficer(GameState state)
        {
            List<Row> aliveOfficers = ((Query)state.state["officers"]).Where("status", "alive").Get();
            if (aliveOfficers.Count == 0)
            {
                _AddForProcessing(state, "DEDICATED_OFFICER_UNAVAILABLE");
                _AddForProcessing(state, "server_TEST_FOR_GANGS");
            }
            else
            {
                _AddForProcessing(state, "SPECIAL_DEDICATEDOFFICER");
                _AddForProcessing(state, "PHASE\\dedicatedOfficer");
            }
        }

        /// <summary>
        /// Works from the free punk space. With 3 or more the player chooses between adding three
        /// punks and shrinking the supply. With 1 or 2, e.g. 22 active of 24, the supply shrinks by
        /// one automatically. With none left, crime rises.
        /// </summary>
        private void _ProblemsInTheHood(GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            int activePunks = (int)game.Get<Number>("activePunks");
            int maxPunks = (int)game.Get<Number>("maxPunks");
            int freeSpace = maxPunks - activePunks;
            if (freeSpace >= 3)
            {
                _AddForProcessing(state, "SPECIAL_PROBLEMSINTHEHOOD");
                _AddForProcessing(state, "PHASE\\problemsInTheHoodChoice");
            }
            else if (freeSpace > 0)
            {
                _AddForProcessing(state, "DECREASE_PUNK_SUPPLY\\1");
                _AddForProcessing(state, "server_TEST_FOR_GANGS");
            }
            else
            {
                _AddForProcessing(state, "INCREASE_CRIME\\punks\\PROBLEMSINTHEHOOD");
                _AddForProcessing(state, "server_TEST_FOR_CRIME_GAME_OVER");
                _AddForProcessing(state, "server_TEST_FOR_GANGS");
            }
        }

        /// <summary>
        /// Decides from two tests: at least two alive officers allows removing officers, and room
        /// for two more punks allows adding them. Neither raises crime, exactly one is applied at
        /// once, and both let the player choose.
        /// </summary>
        private void _Overburdened(GameState state)
        {
            bool canRemoveOfficers = false;
            bool canAddPunks = false;
            List<Row> aliveOfficers = ((Query)state.state["officers"]).Where("status", "alive").Get();
            if (aliveOfficers.Count >= 2)
            {
                canRemoveOfficers = true;
            }
            Row game = ((Query)state.state["game"]).First();
            int activePunks = (int)game.Get<Number>("activePunks");
            int maxPunks = (int)game.Get<Number>("maxPunks");
            canAddPunks = activePunks + 2 <= maxPunks;

            _AddForProcessing(state, "SPECIAL_OVERBURDENED");
            if (!canAddPunks && !canRemoveOfficers)
            {
                _AddForProcessing(state, "INCREASE_CRIME\\special\\OVERBURDENED");
                _AddForProcessing(state, "server_TEST_FOR_CRIME_GAME_OVER");
                _AddForProcessing(state, "server_TEST_FOR_GANGS");
            }
            else if (canRemoveOfficers && !canAddPunks)
            {
                _OverburdenedChoiceOfficers(state);
            }
            else if (canAddPunks && !canRemoveOfficers)
            {
                _OverburdenedChoiceAddPunks(state);
            }
            else
            {
                _AddForProcessing(state, "PHASE\\overburdenedChoice");
            }
        }

        /// <summary>
        /// Finds the hoods with the fewest punks, a missing count reading as zero. Punk counts 2,
        /// 0, 1, 0, 3 and 4 for hoods 1 to 6 tie hoods 2 and 4 at zero, so the player picks between
        /// them. A single quietest hood gets three punks at once, and crime rises if they don't
        /// fit.
        /// </summary>
        private void _CrimeWave(GameState state)
        {
            int fewestPunks = 999;
            List<int> quietestHoods = new List<int>();
            for (int hood = 1; hood <= 6; hood++)
            {
                Row staticLocation = ((Query)state.staticData.data["locations"]).Where("name", hood + " Hood").First();
                Row gameLocation = ((Query)state.state["gameLocations"]).Where("staticLocation", (Value)staticLocation).First();
                int punkCount = 0;
                Number punks = gameLocation.Get<Number>("punks");
                if ((Value)punks != null)
                {
                    punkCount = (int)punks;
                }
                if (punkCount < fewestPunks)
                {
                    // A new lowest count starts a fresh list, and the equality check below then
                    // adds the current hood to it.
                    fewestPunks = punkCount;
                    quietestHoods = new List<int>();
                }
                if (punkCount == fewestPunks)
                {
                    quietestHoods.Add(hood);
                }
            }

            if (quietestHoods.Count > 1)
            {
                _AddForProcessing(state, "SPECIAL_CRIMEWAVE");
                foreach (int hood in quietestHoods)
                {
                    _AddForProcessing(state, "CRIME_WAVE_POTENTIAL_HOOD\\" + hood);
                }
                _AddForProcessing(state, "PHASE\\crimeWave");
            }
            else
            {
                _AddForProcessing(state, "SPECIAL_CRIMEWAVE");
                bool success = _AddPunks(state, 3, true, true, quietestHoods[0]);
                if (!success)
                {
                    _AddForProcessing(state, "INCREASE_CRIME\\punks\\CRIMEWAVE");
                    _AddForProcessing(state, "server_TEST_FOR_CRIME_GAME_OVER");
                }
                _AddForProcessing(state, "server_TEST_FOR_GANGS");
            }
        }

        /// <summary>
        /// Officer down needs an alive officer and some hood with at least 2 punks. If either is
        /// missing, another event card is drawn straight away and passes the skill gates again.
        /// </summary>
        private void _OfficerDown(GameState state)
        {
            bool canHappen = false;
            List<Row> aliveOfficers = ((Query)state.state["officers"]).Where("status", "alive").Get();
            if (aliveOfficers.Count > 0)
            {
                for (int hood = 1; hood <= 6; hood++)
                {
                    Number punks = Helpers.GetPunksGameLocation(state.state, state.staticData.data, hood).Get<Number>("punks");
                    if ((Value)punks != null && (float)punks >= 2.0f)
                    {
                        canHappen = true;
                        break;
                    }
                }
            }

            if (!canHappen)
            {
                _DrawEventCard(state);
            }
            else
            {
                _AddForProcessing(state, "SPECIAL_OFFICERDOWN");
                _AddForProcessing(state, "PHASE\\officerDown");
            }
        }

        /// <summary>
        /// Starts the gas leak and tests at once whether enough players already stand on its
        /// street.
        /// </summary>
        private void _GasLeak(GameState state)
        {
            _AddForProcessing(state, "SPECIAL_GASLEAK");
            _AddForProcessing(state, "server_TEST_FOR_GAS_LEAK_SOLVED");
            _AddForProcessing(state, "server_TEST_FOR_GANGS");
        }

        /// <summary>
        /// Starts a riot only if three more punks fit; otherwise crime rises and nothing else of
        /// the riot happens.
        /// </summary>
        private void _StreetRiot(GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            int activePunks = (int)game.Get<Number>("activePunks");
            int maxPunks = (int)game.Get<Number>("maxPunks");
            if (activePunks + 3 > maxPunks)
            {
                _AddForProcessing(state, "INCREASE_CRIME\\special\\RIOT");
                _AddForProcessing(state, "server_TEST_FOR_CRIME_GAME_OVER");
                _AddForProcessing(state, "server_TEST_FOR_GANGS");
            }
            else
            {
                _AddForProcessing(state, "SPECIAL_RIOT");
                _AddForProcessing(state, "server_TEST_FOR_GANGS");
            }
        }

        /// <summary>
        /// Starts a jailbreak only if three more punks fit; otherwise crime rises.
        /// </summary>
        private void _JailBreak(GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            int activePunks = (int)game.Get<Number>("activePunks");
            int maxPunks = (int)game.Get<Number>("maxPunks");
            if (activePunks + 3 > maxPunks)
            {
                _AddForProcessing(state, "INCREASE_CRIME\\punks\\JAILBREAK");
                _AddForProcessing(state, "server_TEST_FOR_CRIME_GAME_OVER");
                _AddForProcessing(state, "server_TEST_FOR_GANGS");
            }
            else
            {
                _AddForProcessing(state, "SPECIAL_JAILBREAK");
                _AddForProcessing(state, "server_TEST_FOR_GANGS");
            }
        }

        /// <summary>
        /// Starts the amok only if two more punks fit, and then blocks police draws at Police
        /// Station until the amok is busted.
        /// </summary>
        private void _DetaineesRunAmok(GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            int activePunks = (int)game.Get<Number>("activePunks");
            int maxPunks = (int)game.Get<Number>("maxPunks");
            if (activePunks + 2 > maxPunks)
            {
                _AddForProcessing(state, "INCREASE_CRIME\\punks\\AMOK");
                _AddForProcessing(state, "server_TEST_FOR_CRIME_GAME_OVER");
                _AddForProcessing(state, "server_TEST_FOR_GANGS");
            }
            else
            {
                _AddForProcessing(state, "SPECIAL_AMOK");
                _AddForProcessing(state, "SPECIAL_PREVENT_POLICE_DRAW\\Police Station");
                _AddForProcessing(state, "server_TEST_FOR_GANGS");
            }
        }

        /// <summary>
        /// Starts the car theft; _MoveCarTheft advances it on each later event draw.
        /// </summary>
        private void _CarTheft(GameState state)
        {
            _AddForProcessing(state, "SPECIAL_CARTHEFT");
            _AddForProcessing(state, "server_TEST_FOR_GANGS");
        }

        /// <summary>
        /// Places three random punks, then offers the city knowledge reroll when the current player
        /// has that skill, otherwise the reroll air-support check.
        /// </summary>
        private void _ProblemsInTheHoodChooseAdd(GameState state)
        {
            _AddPunks(state, 3, true, true, -1);
            List<Text> skills = (List<Text>)((Query)state.state["game"]).First().Get<Row>("currentPlayer").Get<Group<Text>>("skills");
            if (skills.Contains("cityknowledge"))
            {
                _AddForProcessing(state, "PHASE\\cityknowledge_choice");
            }
            else
            {
                _AddForProcessing(state, "server_CHECK_FOR_REROLLPUNKS_AIR_SUPPORT");
            }
        }

        /// <summary>
        /// Shrinks the punk supply by one instead of adding punks.
        /// </summary>
        private void _ProblemsInTheHoodChooseRemove(GameState state)
        {
            _AddForProcessing(state, "DECREASE_PUNK_SUPPLY\\1");
            _AddForProcessing(state, "server_TEST_FOR_GANGS");
        }

        /// <summary>
        /// Places three punks in the chosen hood; if they don't fit, crime rises, and either way
        /// the gang test follows.
        /// </summary>
        private void _CrimeWaveChooseHood(GameState state, int hood)
        {
            bool success = _AddPunks(state, 3, true, true, hood);
            if (!success)
            {
                _AddForProcessing(state, "INCREASE_CRIME\\punks\\CRIMEWAVE");
                _AddForProcessing(state, "server_TEST_FOR_CRIME_GAME_OVER");
            }
            _AddForProcessing(state, "server_TEST_FOR_GANGS");
        }

        /// <summary>
        /// Removes one officer. overburdenedOfficersToRemove is read before REMOVE_OFFICER applies,
        /// so 1 means this was the last and play moves on to the gang test; otherwise the action
        /// stays open for the next removal.
        /// </summary>
        private void _OverburdenedRemoveOfficer(GameState state, int officerIndex)
        {
            _AddForProcessing(state, "REMOVE_OFFICER\\" + officerIndex);
            int officersToRemove = (int)((Query)state.state["game"]).First().Get<Number>("overburdenedOfficersToRemove");
            if (officersToRemove == 1)
            {
                _AddForProcessing(state, "server_TEST_FOR_GANGS");
            }
            else
            {
                _AddForProcessing(state, "ACTION_COMPLETE");
            }
        }

        /// <summary>
        /// Only opens the officer-removal phase; each removal then goes through
        /// _OverburdenedRemoveOfficer.
        /// </summary>
        private void _OverburdenedChoiceOfficers(GameState state)
        {
            _AddForProcessing(state, "PHASE\\overburdenedRemoveOfficers");
        }

        /// <summary>
        /// Places two random punks, then offers the city knowledge reroll or the reroll air-support
        /// check.
        /// </summary>
        private void _OverburdenedChoiceAddPunks(GameState state)
        {
            _AddPunks(state, 2, true, true, -1);
            List<Text> skills = (List<Text>)((Query)state.state["game"]).First().Get<Row>("currentPlayer").Get<Group<Text>>("skills");
            if (skills.Contains("cityknowledge"))
            {
                _AddForProcessing(state, "PHASE\\cityknowledge_choice");
            }
            else
            {
                _AddForProcessing(state, "server_CHECK_FOR_REROLLPUNKS_AIR_SUPPORT");
            }
        }

        /// <summary>
        /// Marks a player for optional training.
        /// </summary>
        private void _OptionalTrainingChoosePlayer(GameState state, string playerID)
        {
            _AddForProcessing(state, "OPTIONAL_TRAINING_CHOOSE\\" + playerID);
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Unmarks a player for optional training.
        /// </summary>
        private void _OptionalTrainingUnchoosePlayer(GameState state, string playerID)
        {
            _AddForProcessing(state, "OPTIONAL_TRAINING_UNCHOOSE\\" + playerID);
            _AddForProcessing(state, "ACTION_COMPLETE");
        }

        /// <summary>
        /// Moves every chosen player to 3n, then gives each one police card while
        /// Helpers.CanPoliceCardsBeDrawn allows it, checking before each draw and refilling an
        /// emptied deck. All moves are queued before any card event.
        /// </summary>
        private void _OptionalTrainingComplete(GameState state)
        {
            List<Row> chosenPlayers = ((Query)state.state["players"]).Where("chosenForTraining", (Value)true).Get();
            foreach (Row player in chosenPlayers)
            {
                string playerID = (string)player.Get<Text>("playerID");
                _AddForProcessing(state, "MOVE\\" + playerID + "\\3n");
            }
            foreach (Row player in chosenPlayers)
            {
                if (Helpers.CanPoliceCardsBeDrawn(state))
                {
                    Row card = ServerDeck.Draw("policeDeck", state.state);
                    string playerID = (string)player.Get<Text>("playerID");
                    _AddForProcessing(state, "GIVE_POLICE_CARD\\" + playerID + "\\" + (int)card.Get<Number>("index") + "\\optionalTraining");
                    if (ServerDeck.CountCards("policeDeck", state.state) == 0)
                    {
                        ServerDeck.AddDiscardsAndReshuffle("policeDeck", state.state);
                    }
                }
            }
            _AddForProcessing(state, "server_TEST_FOR_GANGS");
        }

        /// <summary>
        /// Resolves the dedicated officer special. An index of -1 skips straight to the gang test.
        /// Otherwise the officer is removed when removeOfficer is true, a hood is rolled and up to
        /// three of its punks are cleared: 5 punks clear 3, 2 clear 2, and none clear 0. The hood,
        /// officer and count are parked so an air-support reroll can undo and redo the roll.
        /// </summary>
        private void _DedicatedOfficerChosen(GameState state, int officerIndex, bool removeOfficer)
        {
            if (officerIndex == -1)
            {
                _AddForProcessing(state, "server_TEST_FOR_GANGS");
                return;
            }

            if (removeOfficer)
            {
                _AddForProcessing(state, "REMOVE_OFFICER\\" + officerIndex);
            }
            int hood = rng.Next(1, 7);
            _AddForProcessing(state, "DIE_ROLL\\" + hood + "\\dedicatedhood");
            _AddForProcessing(state, "DEDICATED_HOOD_CLEANUP\\" + hood);
            Row punksLocation = Helpers.GetPunksGameLocation(state.state, state.staticData.data, hood);
            Number punks = punksLocation.Get<Number>("punks");
            int punksRemoved = 0;
            if ((Value)punks != null)
            {
                // At most three punks are removed, one BUST_SUCCESS each.
                if ((float)punks > 3.0f)
                {
                    punksRemoved = 3;
                }
                else
                {
                    punksRemoved = (int)punks;
                }
            }
            for (int i = 0; i < punksRemoved; i++)
            {
                _AddForProcessing(state, "BUST_SUCCESS\\" + hood);
            }
            ((Query)state.state["game"]).First()["airsuppport_dedicated_hood"] = (Value)hood;
            ((Query)state.state["game"]).First()["airsuppport_dedicated_officer"] = (Value)officerIndex;
            ((Query)state.state["game"]).First()["airsuppport_dedicated_punksremoved"] = (Value)punksRemoved;
            // The next step offers an air-support reroll or goes on to the gang test.
            _AddForProcessing(state, "server_CHECK_DEDICATED_OFFICER_AIR_SUPPORT");
        }

        /// <summary>
        /// Completes the air-support wait, puts the removed punks back in the same hood, discards
        /// the card and redoes the special with the same officer without removing it again.
        /// </summary>
        private void _DedicatedAirSupportReroll(GameState state, int cardIndex)
        {
            _UserInputComplete(state);
            int hood = (int)((Query)state.state["game"]).First().Get<Number>("airsuppport_dedicated_hood");
            int punksRemoved = (int)((Query)state.state["game"]).First().Get<Number>("airsuppport_dedicated_punksremoved");
            for (int i = 0; i < punksRemoved; i++)
            {
                _AddForProcessing(state, "ADD_PUNK\\" + hood + "\\PERMANENT");
            }
            Row card = ((Query)state.staticData.data["policeCards"]).Where("index", cardIndex).First();
            ServerDeck.Discard("policeDeck", card, state.state);
            _AddForProcessing(state, "DISCARD_POLICECARD\\" + cardIndex);
            _AddForProcessing(state, "server_REDO_DEDICATED_OFFICER");
        }

        /// <summary>
        /// Completes the air-support wait and keeps the rolled hood.
        /// </summary>
        private void _DedicatedAirSupportDontReroll(GameState state)
        {
            _UserInputComplete(state);
            _AddForProcessing(state, "server_TEST_FOR_GANGS");
        }

        /// <summary>
        /// Unlike the other air-support checks this one adds a wait marker, which
        /// _DedicatedAirSupportReroll or _DedicatedAirSupportDontReroll completes.
        /// </summary>
        private void _Server_CheckDedicatedOfficerAirSupport(GameState state)
        {
            if (_AnyoneHasAirSupport(state))
            {
                _AddForProcessing(state, "PHASE\\dedicatedOfficerAirSupport");
                _WaitForUserInput(state);
            }
            else
            {
                _AddForProcessing(state, "server_TEST_FOR_GANGS");
            }
        }

        /// <summary>
        /// Redoes the dedicated officer special with the parked officer, passing false so the
        /// officer is not removed a second time.
        /// </summary>
        private void _Server_RedoDedicatedOfficer(GameState state)
        {
            int officerIndex = (int)((Query)state.state["game"]).First().Get<Number>("airsuppport_dedicated_officer");
            _DedicatedOfficerChosen(state, officerIndex, false);
        }

        /// <summary>
        /// Downs the officer, places it in the chosen hood and blocks police draws under that
        /// hood's name until a bust or stakeout clears the hood.
        /// </summary>
        private void _OfficerDownChoice(GameState state, int officerIndex, int hood)
        {
            _AddForProcessing(state, "OFFICER_DOWN\\" + officerIndex);
            _AddForProcessing(state, "MOVE_OFFICER\\" + officerIndex + "\\" + hood + " Hood");
            _AddForProcessing(state, "SPECIAL_PREVENT_POLICE_DRAW\\" + hood + " Hood");
            _AddForProcessing(state, "server_TEST_FOR_GANGS");
        }

        /// <summary>
        /// Records which special is targeted and opens the bust phase; _DoBustPunks reads
        /// targetSpecial to pick the punk count.
        /// </summary>
        private void _BustSpecial(GameState state, string type)
        {
            _AddForProcessing(state, "TARGET_SPECIAL\\" + type);
            _AddForProcessing(state, "PHASE\\bustpunks");
        }

        /// <summary>
        /// Moves the jailbreak one step per event draw, from 3n to colfax2 to colfax1. From any
        /// other location, colfax1 included, the escapees leave: the punk supply shrinks by the
        /// jailbreak's punk count and the special is cleaned up and its card discarded.
        /// </summary>
        private void _MoveJailbreak(GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            string location = (string)game.Get<Row>("specialJailbreakLocation").Get<Text>("name");
            if (location == "3n")
            {
                _AddForProcessing(state, "MOVE_JAILBREAK\\colfax2");
            }
            else if (location == "colfax2")
            {
                _AddForProcessing(state, "MOVE_JAILBREAK\\colfax1");
            }
            else
            {
                _AddForProcessing(state, "DECREASE_PUNK_SUPPLY\\" + (int)game.Get<Number>("specialJailbreakPunks"));
                _AddForProcessing(state, "CLEANUP_SPECIAL\\JAILBREAK");
                ServerDeck.Discard(
                    "eventDeck",
                    ((Query)state.staticData.data["eventCards"]).Where("special", "jailBreak").First(),
                    state.state);
                _AddForProcessing(state, "JAILBREAK_ESCAPED");
            }
        }

        /// <summary>
        /// Moves the car theft one step per event draw, colfax1 to colfax2 to colfax3 to colfax4.
        /// From colfax4 the car escapes at a crime cost. From any other location nothing happens.
        /// </summary>
        private void _MoveCarTheft(GameState state)
        {
            Row game = ((Query)state.state["game"]).First();
            string location = (string)game.Get<Row>("specialCarTheftLocation").Get<Text>("name");
            if (location == "colfax1")
            {
                _AddForProcessing(state, "MOVE_CARTHEFT\\colfax2");
            }
            else if (location == "colfax2")
            {
                _AddForProcessing(state, "MOVE_CARTHEFT\\colfax3");
            }
            else if (location == "colfax3")
            {
                _AddForProcessing(state, "MOVE_CARTHEFT\\colfax4");
            }
            else if (location == "colfax4")
            {
                _AddForProcessing(state, "CLEANUP_SPECIAL\\CARTHEFT");
                ServerDeck.Discard(
                    "eventDeck",
                    ((Query)state.staticData.data["eventCards"]).Where("special", "carTheft").First(),
                    state.state);
                _AddForProcessing(state, "CARTHEFT_ESCAPED");
                _AddForProcessing(state, "INCREASE_CRIME\\special\\CARTHEFT");
                _AddForProcessing(state, "server_TEST_FOR_CRIME_GAME_OVER");
            }
        }

        /// <summary>
        /// Only emergency and traffic cards add a rioter, when a punk fits; if the limit is
        /// reached, crime rises instead.
        /// </summary>
        private void _PossiblyAddToRiot(GameState state, Row card)
        {
            Row game = ((Query)state.state["game"]).First();
            if ((Value)card.Get<Text>("type") == "emergency" || (Value)card.Get<Text>("type") == "traffic")
            {
                int activePunks = (int)game.Get<Number>("activePunks");
                int maxPunks = (int)game.Get<Number>("maxPunks");
                if (activePunks < maxPunks)
                {
                    _AddForProcessing(state, "ADD_RIOTER");
                }
                else
                {
                    _AddForProcessing(state, "INCREASE_CRIME\\punks\\RIOT");
                    _AddForProcessing(state, "server_TEST_FOR_CRIME_GAME_OVER");
                }
            }
        }


        /// <summary>
        /// Rolls for the gas leak: only a 6 explodes, one chance in six. Returns true on an
        /// explosion; with air support available the player may prevent it, otherwise the explosion
        /// is applied now. Either way the caller must not queue the second half of the draw.
        /// </summary>
        private bool _TestGasLeakExplosion(
            GameState state)
        {
            int rand_num = rng.Next(1, 7);
            _AddForProcessing(state, "DIE_ROLL\\" + rand_num + "\\gasleak");
            if (rand_num == 6)
            {
                if (_AnyoneHasAirSupport(state))
                {
                    _AddForProcessing(state, "PHASE\\preventGasExplosionWithAirSupport");
                    _WaitForUserInput(state);
                    return true;
                }
                else
                {
                    _DoGasLeakExplosion(state);
                    return true;
                }
            }

            _AddForProcessing(state, "GAS_DID_NOT_EXPLODE");
            return false;
        }

        /// <summary>
        /// Completes the prevention wait and lets the explosion happen.
        /// </summary>
        private void _AirSupportDontStopExplosion(
            GameState state)
        {
            _UserInputComplete(state);
            _DoGasLeakExplosion(state);
        }

        /// <summary>
        /// Completes the prevention wait, discards the air support card, reports that nothing
        /// exploded and continues the event draw.
        /// </summary>
        private void _AirSupportStopExplosion(
            GameState state,
            int cardIndex)
        {
            _UserInputComplete(state);
            Row card = ((Query)state.staticData.data["policeCards"]).Where("index", cardIndex).First();
            ServerDeck.Discard("policeDeck", card, state.state);
            _AddForProcessing(state, "DISCARD_POLICECARD\\" + cardIndex);
            _AddForProcessing(state, "GAS_DID_NOT_EXPLODE");
            _AddForProcessing(state, "server_SECOND_HALF_OF_DRAW_EVENT");
        }

        /// <summary>
        /// Applies the explosion: crime rises, the gas leak is cleaned up and its card discarded,
        /// and every player on calhoun1 is injured or offered the rugged choice. Each rugged prompt
        /// adds its own wait marker, so the queued second half of the draw waits behind all of
        /// them.
        /// </summary>
        private void _DoGasLeakExplosion(
            GameState state)
        {
            _AddForProcessing(state, "GAS_EXPLODED");
            _AddForProcessing(state, "CLEANUP_SPECIAL\\GASLEAK");
            _AddForProcessing(state, "INCREASE_CRIME\\special\\GASLEAK");
            _AddForProcessing(state, "server_TEST_FOR_CRIME_GAME_OVER");
            ServerDeck.Discard(
                "eventDeck",
                ((Query)state.staticData.data["eventCards"]).Where("special", "gasLeak").First(),
                state.state);
            List<Row> players = ((Query)state.state["players"]).Get();
            foreach (Row player in players)
            {
                if ((Value)player.Get<Row>("street").Get<Text>("name") == "calhoun1")
                {
                    List<Text> skills = (List<Text>)player.Get<Group<Text>>("skills");
                    List<Row> hand = (List<Row>)player.Get<Group<Row>>("hand");
                    if (skills.Contains("rugged") && hand.Count != 0)
                    {
                        _AddForProcessing(state, "SET_RUGGED_PLAYER\\" + (string)player.Get<Text>("playerID"));
                        _AddForProcessing(state, "PHASE\\rugged_choice");
                        _WaitForUserInput(state);
                    }
                    else
                    {
                        _GoToHospital(state, "emergency", player);
                    }
                }
            }
            _AddForProcessing(state, "server_SECOND_HALF_OF_DRAW_EVENT");
        }

        /// <summary>
        /// Counts helpers at calhoun1 while a gas leak is active: each player on that street and
        /// the support vehicle if it is parked there. Two or more solve the leak, so one player
        /// plus the vehicle is enough. Only players earn a donut.
        /// </summary>
        private void _Server_TestForGasLeakSolved(GameState state)
        {
            if (!Helpers.IsSpecialGasLeak(state)) { return; }
            int helping = 0;
            List<Row> players = ((Query)state.state["players"]).Get();
            foreach (Row player in players)
            {
                if ((Value)player.Get<Row>("street").Get<Text>("name") == "calhoun1") { helping++; }
            }
            Row game = ((Query)state.state["game"]).First();
            if (game.Get<Row>("supportVehicle") != null && (Value)game.Get<Row>("supportVehicle").Get<Text>("name") == "calhoun1") { helping++; }


            if (helping >= 2)
            {
                _AddForProcessing(state, "GAS_LEAK_SOLVED");
                _AddForProcessing(state, "CLEANUP_SPECIAL\\GASLEAK");
                ServerDeck.Discard(
                    "eventDeck",
                    ((Query)state.staticData.data["eventCards"]).Where("special", "gasLeak").First(),
                    state.state);
                foreach (Row player in players)
                {
                    if ((Value)player.Get<Row>("street").Get<Text>("name") == "calhoun1")
                    {
                        _AddForProcessing(state, "ADD_DONUT\\" + (string)player.Get<Text>("playerID") + "\\gasLeakSolved");
                    }
                }
                _AddForProcessing(state, "ACTION_COMPLETE");
            }
        }

        /// <summary>
        /// Only opens the car-theft phase; a card is chosen in the next request.
        /// </summary>
        private void _PrepareHandleCarTheft(GameState state)
        {
            _AddForProcessing(state, "PHASE\\handleCarTheft");
        }

        /// <summary>
        /// Ends the car theft with the given card: the card and the theft's event card are
        /// discarded, and every player on the theft's current street gets a donut.
        /// </summary>
        private void _HandleCarTheft(GameState state, int cardIndex)
        {
            _AddForProcessing(state, "USER_ACTION_TAKEN");
            Row card = ((Query)state.staticData.data["policeCards"]).Where("index", cardIndex).First();
            ServerDeck.Discard("policeDeck", card, state.state);
            _AddForProcessing(state, "DISCARD_POLICECARD\\" + cardIndex);
            _AddForProcessing(state, "CLEANUP_SPECIAL\\CARTHEFT");
            ServerDeck.Discard(
                "eventDeck",
                ((Query)state.staticData.data["eventCards"]).Where("special", "carTheft").First(),
                state.state);
            Row game = ((Query)state.state["game"]).First();
            Row locationRow = game.Get<Row>("specialCarTheftLocation");
            // Players are selected by their street field equal to the car theft location row.
            List<Row> players = ((Query)state.state["players"]).Where("street", locationRow).Get();
            foreach (Row player in players)
            {
                _AddForProcessing(state, "ADD_DONUT\\" + (string)player.Get<Text>("playerID") + "\\carTheft");
            }
            _AddForProcessing(state, "SET_ACTION_TAKEN\\carTheft");
            _AddForProcessing(state, "PHASE\\action");
        }

        /// <summary>
        /// Backs out without spending a card.
        /// </summary>
        private void _CancelHandleCarTheft(GameState state)
        {
            _AddForProcessing(state, "PHASE\\action");
        }

        /// <summary>
        /// Ends the game once crime reaches 6 or more; every INCREASE_CRIME above is followed by
        /// this step.
        /// </summary>
        private void _Server_TestForCrimeGameOver(GameState state)
        {
            if ((float)((Query)state.state["game"]).First().Get<Number>("crime") >= 6.0f)
            {
                _AddForProcessing(state, "GAME_OVER\\crime");
                _AddForProcessing(state, "PHASE\\gameover");
            }
        }

        /// <summary>
        /// Tags the chat with "player" plus the seat number, so player 2 sends
        /// "CHAT\player2\&lt;text&gt;". Chat events pass a pending wait in _ProcessOutput.
        /// </summary>
        private void _Chat(GameState state, string chat, int player)
        {
            string from = "player" + player;
            string chatEvent = "CHAT\\" + from + "\\" + chat;
            _AddForProcessing(state, chatEvent);
        }

        /// <summary>
        /// Turns "a,1#b,2" into two UPDATE_USER_CONTROL events; a component without exactly one
        /// comma is skipped.
        /// </summary>
        private void _UpdateUserControl(GameState state, string list)
        {
            string[] components = list.Split('#');

            foreach (string component in components)
            {
                string[] desc = component.Split(',');
                if (desc.Length == 2)
                {
                    string compEvent = "UPDATE_USER_CONTROL\\" + desc[0] + "\\" + desc[1];
                    _AddForProcessing(state, compEvent);
                }
            }
        }

        /// <summary>
        /// Inserts a new wait marker ahead of the first existing one, for prompts raised while
        /// another wait is pending.
        /// </summary>
        private void _WaitForUserInputAsUserInput(GameState state)
        {
            _AddForProcessingAsUserInput(state, "<USERINPUT>");
        }

        /// <summary>
        /// Appends a wait marker; every event appended after it is held until the marker is
        /// removed.
        /// </summary>
        private void _WaitForUserInput(GameState state)
        {
            _AddForProcessing(state, "<USERINPUT>");
        }

        /// <summary>
        /// Removes the first wait marker in the queue, releasing what sat behind it up to the next
        /// marker on the next output.
        /// </summary>
        private void _UserInputComplete(GameState state)
        {
            _AddForProcessingAsUserInput(state, "<COMPLETE>");
        }

        /// <summary>
        /// Places the event just before the first wait marker, so it comes out before the events
        /// that marker holds back.
        /// </summary>
        private void _AddForProcessingAsUserInput(GameState state, string ev)
        {
            _internal_AddForProcessing(state, ev, true);
        }

        /// <summary>
        /// Places the event just after the first wait marker, ahead of other held events but still
        /// held.
        /// </summary>
        private void _AddForProcessingAfterFirstUserInput(GameState state, string ev)
        {
            _internal_AddForProcessing(state, ev, true, true);
        }

        /// <summary>
        /// Appends the event at the end of the queue.
        /// </summary>
        private void _AddForProcessing(GameState state, string ev)
        {
            _internal_AddForProcessing(state, ev, false);
        }

        /// <summary>
        /// Edits the single internal_ProcessQueue row, creating it on first use. Normal events are
        /// appended. User-input events are placed around the first "&lt;USERINPUT&gt;": before it,
        /// after it when after is true, or, for "&lt;COMPLETE&gt;", by removing it. For the queue
        /// A, &lt;USERINPUT&gt;, B, an insert gives A, X, &lt;USERINPUT&gt;, B; with after it gives
        /// A, &lt;USERINPUT&gt;, X, B; and &lt;COMPLETE&gt; gives A, B.
        /// </summary>
        private void _internal_AddForProcessing(GameState state, string ev, bool asUserInput, bool after = false)
        {
            Row log = ((Query)state.state["internal_ProcessQueue"]).First();
            if (log == null)
            {
                log = state.state["internal_ProcessQueue"].New();
            }
            Group<Text> events = log.Get<Group<Text>>("events");
            List<Text> es;

            // A row with no events group yet starts from an empty list.
            if (events == null)
            {
                es = new List<Text>();
            }
            else
            {
                es = (List<Text>)events;
            }

            Group<Text> newList;
            if (asUserInput)
            {
                // IndexOf finds the first marker, so with several pending waits every insert and
                // completion works on the oldest one.
                int waitRequestIndex = es.IndexOf("<USERINPUT>");
                if (ev == "<COMPLETE>")
                {
                    es.RemoveAt(waitRequestIndex);
                }
                else
                {
                    if (after)
                    {
                        es.Insert(waitRequestIndex+1, ev);
                    }
                    else
                    {
                        es.Insert(waitRequestIndex, ev);
                    }
                    
                }
            }
            else
            {
                es.Add(ev);
            }
            
            // The edited list is copied into a new group and written back to the row.
            newList = new Group<Text>();
            foreach (Text e in es)
            {
                newList.Add(e);
            }
            ((Query)state.state["internal_ProcessQueue"]).First()["events"] = newList;
        }

        /// <summary>
        /// Returns the events that can go out now and keeps the rest for later calls. Events are
        /// exported in order until the first "&lt;USERINPUT&gt;"; after it only CHAT events are
        /// exported. For A, &lt;USERINPUT&gt;, CHAT\player1\hi, B this returns A and the chat and
        /// leaves &lt;USERINPUT&gt;, B.
        /// </summary>
        private List<string> _ProcessOutput(GameState state)
        {
            List<string> exportList = new List<string>();
            Row log = ((Query)state.state["internal_ProcessQueue"]).First();
            if (log == null)
            {
                log = state.state["internal_ProcessQueue"].New();
            }

            List<Text> events = (List<Text>)log.Get<Group<Text>>("events");
            if (events == null) { events = new List<Text>(); }

            // Once a marker is seen, everything after it is held, including later markers.
            bool waitingForInput = false;
            foreach (Text e in events)
            {
                if ((Value)e == "<USERINPUT>")
                {
                    waitingForInput = true;
                }
                if (!waitingForInput || ((string)e).StartsWith("CHAT\\")) // Chat is allowed to appear no matter what
                {
                    exportList.Add((string)e);
                }
            }

            // Remove exported items from cached/saved events list
            exportList.ForEach(t => events.Remove(t));
            // The marker itself is never exported, so it stays at the head of the queue until a
            // <COMPLETE> removes it.
            Group<Text> newList = new Group<Text>();
            foreach (Text e in events)
            {
                newList.Add(e);
            }
            ((Query)state.state["internal_ProcessQueue"]).First()["events"] = newList;

            return exportList;
        }

    }
}
