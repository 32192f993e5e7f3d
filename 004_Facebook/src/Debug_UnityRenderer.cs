/*
 * Turns a rules-engine GameState into a plain-text screen and a numbered list of legal commands
 * for a debug client. State arrives through CompletelyNewState, GameOn and ShowEvent, which store
 * it in useState, rewrite the shared static text buffer and rebuild two parallel lists: options
 * holds command strings and renderOptions holds their labels. Phase-specific offers go through the
 * Precinct_MayI check for this renderer's team. Movement and coordinator offers use their own
 * current-player test instead. Input comes back as a button index or as typed digits plus Enter,
 * both selecting an entry of options, and GetCommand hands that command out once and then clears
 * it.
 */
using System;
using System.Collections.Generic;
using Precinct;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using UnityEngine;

class Debug_UnityRenderer
{
	/// <summary>
	/// Team this renderer acts for. -1 means every team and is set by YourTeamIs on "ALL". Any
	/// other value is compared with the current player's id as "player" + myTeam, so 2 matches
	/// "player2".
	/// </summary>
	private int myTeam = 0;
	/// <summary>
	/// Every event passed to ShowEvent except those dropped by _AddToEventQueue. Nothing in this
	/// class removes entries.
	/// </summary>
	private List<string> eventQueue = new List<string>();
	/// <summary>
	/// Pending selected command. It is null when nothing is pending, set by ButtonPressed or
	/// KeyboardInput, and taken and reset by GetCommand.
	/// </summary>
	private string command = null;
	/// <summary>
	/// Permission source consulted by _CheckOption for every phase-specific option.
	/// </summary>
	private Precinct_MayI mayI;
	/// <summary>
	/// Command strings index-aligned with renderOptions: entry i here is the command for label i
	/// there. Both lists must always be appended together, or button indices will select the wrong
	/// command.
	/// </summary>
	private List<string> options = new List<string>() ;
	private List<string> renderOptions = new List<string>() ;
	/// <summary>
	/// Last state used for display and option building. It is null until CompletelyNewState or
	/// ShowEvent stores one, so GameOn and option calculation need one of those calls first.
	/// </summary>
	private GameState useState;
	/// <summary>
	/// Names offered to each player seat in the choosePolice phase, one CHOOSE_POLICE candidate per
	/// name per seat.
	/// </summary>
	private static string[] s_selectPoliceNames = new string[]
	{
		"Gloria Odell",
		"Frank Odell",
		"Horace Sears",
		"Denise Sears",
		"Zuhra Kinney",
		"Yvonne Pierce",
		"Doug Pierce",
		"Cindy Hartley",
		"Stan Hartley",
		"Pablo Costello",
		"Lisa Costello",
		"Regina Edwards",
		"Mike Edwards",
		"Yin Kirkland",
		"James Kirkland"
	};
	/// <summary>
	/// Static, so every instance shares one text buffer; each full display clears it and writes it
	/// again.
	/// </summary>
	private static string theGiantBuffer = string.Empty;
	/// <summary>
	/// Clears the shared buffer, so constructing another renderer also empties the text any
	/// existing one produced.
	/// </summary>
	public Debug_UnityRenderer ( Precinct_MayI mayI )
	{
		this.mayI = mayI ;
		_InitText () ;
	}

    /// <summary>
    /// Returns whatever has been written since the last clear; callers poll this after each state
    /// or event update.
    /// </summary>
    public string GetRenderBuffer()
    {
        return theGiantBuffer;
    }

	/// <summary>
	/// Stores a freshly loaded state. Outside choosePolice the work is done by ShowEvent("LOADED");
	/// in choosePolice the cop selection screen and its options are built here.
	/// </summary>
	public void CompletelyNewState ( GameState state )
	{
		_WriteLine( "world updated" ) ;
		// When the phase is not choosePolice, ShowEvent queues "LOADED", stores the state and
		// redraws it. The redraw clears the buffer, so the line written just above does not remain
		// in that case.
		ShowEvent( "LOADED", state ) ;
		bool displayState = state.state["game"].First().Get<Text>("phase") != "choosePolice" ;
		// Must be assigned before the choose-police display, because in that phase ShowEvent
		// returns without storing the state.
		useState = state ;
		if ( !displayState )
		{
			_ChoosePoliceDisplay() ;
			_CalculateAllOptions() ;
			_RenderAllOptions() ;
		}
	}

	/// <summary>
	/// Relies on useState already being set. During choosePolice it replays the selection screen
	/// through ShowEvent; in any other phase it only recomputes the options.
	/// </summary>
	public void GameOn()
	{
		_WriteLine( "Game On!" ) ;
		if ( useState.state["game"].First().Get<Text>("phase") == "choosePolice" )
		{
			ShowEvent( "CHOOSE_POLICE", useState ) ;
		}
		else
		{
			_CalculateAllOptions() ;
			_RenderAllOptions() ;
		}
	}

	/// <summary>
	/// Main entry for state changes. ev names the event, with fields separated by backslashes, and
	/// ultimateState is the state after it.
	/// </summary>
	public void ShowEvent ( string ev, GameState ultimateState )
	{
		// "empty" only refreshes the state and options. It is neither queued nor drawn.
		if ( ev == "empty" )
		{
			useState = ultimateState ;
			_CalculateAllOptions() ;
			_RenderAllOptions() ;
			return ;
		}

		_AddToEventQueue( ev ) ;

		// The first field is the event name; for example "CHOOSE_POLICE\player1\x" gives
		// "CHOOSE_POLICE" in split[0].
		string [] split = ev.Split(new char[]{'\\'});

		if ( split[0] == "CHOOSE_POLICE" )
		{
			// A cop pick redraws the selection screen whatever the phase, and the state is stored
			// before drawing because the display reads useState.
			useState = ultimateState ;
			_ChoosePoliceDisplay() ;
			_CalculateAllOptions() ;
			_RenderAllOptions() ;
		}
		else
		{
			// Outside choosePolice the full board is drawn; inside it, other events change only
			// the event queue.
			bool displayState = ultimateState.state["game"].First().Get<Text>("phase") != "choosePolice" ;

			// Any event containing "server" stops here, so useState and the options keep the
			// previous state. _AddToEventQueue has already dropped the ones containing "server_".
			if ( ev.Contains ( "server" ) ) return ;

			if ( displayState )
			{
				_WriteLine( "<Enter> to continue" ) ;
				_ResetColor() ;
				// Stored before _StateDisplay and _CalculateAllOptions, since both read useState
				// rather than the argument.
				useState = ultimateState ;
				_StateDisplay() ;
				_WriteLine( "-------------------------------------------------------" ) ;

				_CalculateAllOptions() ;
				_RenderAllOptions() ;

				// The game-over lines are appended after the board so they appear at the bottom of
				// the buffer.
				if (ev.Contains("GAME_OVER"))
				{
					_GameOverSequence(ev);
				}
			}
		}
	}

	/// <summary>
	/// Sets myTeam from a team string. "ALL" gives -1, and a number such as "3" gives 3.
	/// </summary>
	public void YourTeamIs ( string team )
	{
		_WriteLine( "MY TEAM IS: " + team ) ;
		if ( team == "ALL" )
		{
			myTeam = -1;
		}
		else
		{
			// If the text is not an integer, TryParse writes 0 into myTeam, so the renderer then
			// acts for "player0".
			int.TryParse( team, out myTeam ) ;
		}
	}

	private string commandInProcess = string.Empty ;

	/// <summary>
	/// The index refers to the label order returned by GetButtons, which matches options. There is
	/// no range check, so an index outside options throws ArgumentOutOfRangeException.
	/// </summary>
	public void ButtonPressed(int index)
	{
		command = options[index];
	}

	/// <summary>
	/// Builds a typed option number one character at a time. Enter resolves it against options and
	/// backspace discards it.
	/// </summary>
	public void KeyboardInput ( char c )
	{
		if ( options == null ) return ;

		// Discards the whole typed number, not just the last character, and moves to a fresh line.
		if ( c == 8 ) //backspace
		{
			_WriteLine();
			_ResetColor();
			commandInProcess = string.Empty ;
		}
		else if ( c == '\n' || c == '\r' ) //enter
		{
			int index ;
			// With 5 options, typing "3" then Enter selects options[3]. Typing "7" or "x" selects
			// nothing and redraws the ">" prompt.
			if ( int.TryParse ( commandInProcess, out index ) )
			{
				if ( index > -1 && index < options.Count )
				{
					command = options [ index ] ;
					_WriteLine();
					_WriteLine();
				}
				else
				{
					_WriteLine() ;
					_Write( ">" ) ;
					_ResetColor() ;
				}
			}
			else
			{
				_WriteLine();
				_Write( ">" ) ;
				_ResetColor();
			}
			// Reset after every Enter, whether or not a command was chosen, so the next number
			// starts empty.
			commandInProcess = string.Empty ;
		}
		else
		{
			commandInProcess += c ;
		}
	}

	/// <summary>
	/// Take-once read: a command is returned a single time and later calls return null until a new
	/// selection is made.
	/// </summary>
	public string GetCommand()
	{
		string ret = command ;
		command = null ;
		return ret ;
	}
        
    /// <summary>
    /// Rebuilds both option lists from scratch for the phase in useState. Phase cases offer
    /// candidate commands, and most are kept only if _CheckOption's permission check agrees. An
    /// unknown phase leaves only the chat entry.
    /// </summary>
    private void _CalculateAllOptions()
    {
        options = new List<string>();
        renderOptions = new List<string>();
        // can always chat !
        options.Add("CHAT\\" + _RandomChatString());
        renderOptions.Add("Chat");

		switch (useState.state["game"].First().Get<Text>("phase"))
		{

		//=================================
		case "move":
			// These movement helpers add entries directly and skip the permission check, using
			// their own current-player and moved flags.
			_CheckMoves();
			_CheckSupportCarMoves();
			_CheckEscortMoves();
			_CheckSupportCarEscortMoves();
			_CheckCoordinatorSkill();
			_CheckOption("CHANGECAR","Change Car");
			_CheckOption("COMMIT_DONUT", "Use +1 donut for +1 Speed");
			_CheckOption("UNCOMMIT_DONUT", "Cancel 1 donut use");
			_CheckOption("TRANSFER\\DONUT+POLICE", "Transfer: become Joe Kinney for 1 donut + 1 card");
			_CheckOption("TRANSFER\\4POLICE", "Transfer: become Joe Kinney for 4 police cards");
			_CheckPoliceCards();

			// current player needs to commit Voice and Gumshoe cards, too
			{
				// Both commit and uncommit are proposed for every card in the current player's
				// hand; the permission check keeps whichever currently applies.
				List<Row> hand = (List<Row>) useState.state["game"].First().Get<Row>("currentPlayer").Get<Group<Row>>("hand");
				foreach ( Row card in hand )
				{
					string type = card.Get<Text>("type") ;
					int iconCount = (int) card.Get<Number>("iconcount") ;
					string icon = card.Get<Text>("icon") ;
					// Cards are identified here by their "index" field, not by their position in
					// the hand.
					_CheckOption("COMMIT_FAST_RESPONSE\\" + (int)card.Get<Number>("index"),
						"Commit: " + type + " - " + iconCount + " " + icon ) ;
					_CheckOption("UNCOMMIT_FAST_RESPONSE\\" + (int)card.Get<Number>("index"),
						"Uncommit: " + type + " - " + iconCount + " " + icon ) ;
				}
			}
			break;

		//=================================
		case "action":
		{
			_CheckOption("CHANGECAR","Change Car");
			_CheckOption("DRAW_EXTRA_CARD", "Draw Extra Police Card");
			_CheckOption("UPGRADECOP\\speed","Upgrade Speed");
			_CheckOption("UPGRADECOP\\investigation","Upgrade Investigation");
			_CheckOption("UPGRADECOP\\arrest","Upgrade Arrest");
			_CheckOption("UPGRADECOP\\emergency","Upgrade Emergency");

			// One bust candidate for each bad hood, numbered 1 to 6.
			for ( int i = 0 ; i < 6 ; i++ )
			{
				_CheckOption( "PREPARE_BUSTPUNKS\\" + ( i + 1 ), "Bust Punks in Bad Hood #" + ( i + 1 ) );
			}
			_CheckOption( "BUST_SPECIAL_RIOT","Bust Rioters" ) ;
			_CheckOption( "BUST_SPECIAL_AMOK","Bust Detainees Running Amok" ) ;
			_CheckOption( "BUST_SPECIAL_JAILBREAK","Bust Jail Break" ) ;
			_CheckOption("PREPARE_HANDLE_CAR_THEFT","Stop the stolen car");
			
			// Each current emergency gets a manual and an automatic option, both keyed by the
			// emergency card's index.
			List<Row> emergencies = useState.state["currentEmergencies"].Get();
			foreach ( Row emergency in emergencies )
			{
				int card = (int)emergency.Get<Row>("card").Get<Number>("index") ;
				_CheckOption( "PREPARE_EMERGENCY\\" + card, "Handle Emergency " + emergency.Get<Row>("card").Get<Text>("title") ) ;
				_CheckOption( "CONNECTED\\" + card, "Connected: Auto-Handle Emergency " + emergency.Get<Row>("card").Get<Text>("title") ) ;
			}

			_CheckOption( "PREPARE_INVESTIGATE\\weapon","Investigate Murder Weapon");
			_CheckOption( "PREPARE_INVESTIGATE\\witness","Investigate Witnesses");
			_CheckOption( "PREPARE_INVESTIGATE\\crimescene","Investigate Crime Scene");
			_CheckOption( "PREPARE_INVESTIGATE\\morgue","Investigate Morgue");
			_CheckCoordinatorSkill();
			_CheckPoliceCards();
			_CheckOption( "END_ACTION","End Action Phase");
		}
			break ;
		//=================================
		case "bustpunks":
		{
			_CheckOption( "CANCEL_BUSTPUNKS","Cancel Bust Punks") ;
			// Assistance cards from every player's hand are offered, not just the current
			// player's.
			List<Row> players = useState.state["players"].Get() ;
			foreach ( Row player in players )
			{
				string playerID = (string) player.Get<Text>("playerID") ;
				string policeName = (string)player.Get<Row>("police").Get<Text>("id") ;
				List<Row>hand = (List<Row>) player.Get<Group<Row>>("hand") ;
				int cardIndex = 0 ;
				foreach ( Row card in hand )
				{
					// Here a card is named by its position in that player's hand. For example, the
					// third card of player2 gives "REQUEST_ASSISTANCE_CARD\player2\2".
					string option = "REQUEST_ASSISTANCE_CARD\\" + playerID + "\\" + cardIndex ;
					string type = card.Get<Text>("type") ;
					int iconCount = (int) card.Get<Number>("iconcount") ;
					string icon = card.Get<Text>("icon") ;
					_CheckOption( option, "Use " + policeName + " card: " + type + " - " + iconCount + " " + icon ) ;
					option = "UNCOMMIT_ASSISTANCE_CARD\\" + playerID + "\\" + cardIndex ;
					_CheckOption( option, "Unselect " + policeName + " card: " + type + " - " + iconCount + " " + icon ) ;
					cardIndex ++ ;
				}
			}
			// Only officers whose status is "alive" can be involved in a bust.
			List<Row>officers = useState.state["officers"].Where("status","alive").Get();
			foreach ( Row officer in officers )
			{
				int index = (int)officer.Get<Number>("index") ;
				_CheckOption( "COMMIT_OFFICER_TO_BUST\\" + index, "Involve Officer #" + index ) ;
				_CheckOption( "UNCOMMIT_OFFICER_TO_BUST\\" + index, "Do not involve Officer #" + index ) ;
			}
			_CheckOption( "COMMIT_DONUT", "Use +1 donut for +1 Chance" ) ;
			_CheckOption( "UNCOMMIT_DONUT", "Cancel 1 donut use" ) ;
			_CheckOption( "DO_BUSTPUNKS", "Bust those PUNKS!!!" ) ;
		}
			break ;
		//=================================
		case "emergency":
		{
			_CheckOption( "CANCEL_EMERGENCY", "Cancel Emergency" ) ;
			// Uses the same assistance-card scheme as bustpunks, with hand positions as card
			// identifiers.
			List<Row> players = useState.state["players"].Get() ;
			foreach ( Row player in players )
			{
				string playerID =(string) player.Get<Text>("playerID") ;
				string policeName =(string) player.Get<Row>("police").Get<Text>("id") ;
				List<Row>hand = (List<Row>) player.Get<Group<Row>>("hand") ;
				int cardIndex = 0 ;
				foreach ( Row card in hand )
				{

					string option = "REQUEST_ASSISTANCE_CARD\\" + playerID + "\\" + cardIndex ;
					string type = card.Get<Text>("type") ;
					int iconCount = (int) card.Get<Number>("iconcount") ;
					string icon = card.Get<Text>("icon") ;
					_CheckOption( option, "Use " + policeName + " card: " + type + " - " + iconCount + " " + icon ) ;
					option = "UNCOMMIT_ASSISTANCE_CARD\\" + playerID + "\\" + cardIndex ;
					_CheckOption( option, "Unselect " + policeName + " card: " + type + " - " + iconCount + " " + icon ) ;
					cardIndex ++ ;
				}
			}
			_CheckOption( "COMMIT_DONUT", "Use +1 donut for +1 Chance" ) ;
			_CheckOption( "UNCOMMIT_DONUT", "Cancel 1 donut use" ) ;
			_CheckOption( "COMMIT_SWAT_TEAM", "SWAT Commander: Use SWAT team for +2 dice" ) ;
			_CheckOption( "UNCOMMIT_SWAT_TEAM", "Cancel SWAT Commander" ) ;
			{
				// Traffic-redirect commits come from the current player's hand and use the card
				// "index" field.
				List<Row> emergencyHand = (List<Row>) useState.state["game"].First().Get<Row>("currentPlayer").Get<Group<Row>>("hand");
				foreach ( Row card in emergencyHand )
				{
					string type = card.Get<Text>("type") ;
					int iconCount = (int) card.Get<Number>("iconcount") ;
					string icon = card.Get<Text>("icon") ;
					_CheckOption( "COMMIT_REDIRECT_TRAFFIC\\" + (int)card.Get<Number>("index"),
						"Commit: " + type + " - " + iconCount + " " + icon ) ;
					_CheckOption( "UNCOMMIT_REDIRECT_TRAFFIC\\" + (int)card.Get<Number>("index"),
						"Uncommit: " + type + " - " + iconCount + " " + icon ) ;
				}
			}
			_CheckOption( "DO_EMERGENCY", "Handle that EMERGENCY!!!" ) ;
		}
			break;
		//=================================
		case "investigate":
		{
			_CheckOption( "CANCEL_INVESTIGATE", "Cancel Investigation" ) ;
			// Uses the same assistance-card scheme as bustpunks, without officers or SWAT.
			List<Row> players = useState.state["players"].Get() ;
			foreach ( Row player in players )
			{
				string playerID =(string) player.Get<Text>("playerID") ;
				string policeName =(string) player.Get<Row>("police").Get<Text>("id") ;
				List<Row>hand = (List<Row>) player.Get<Group<Row>>("hand") ;
				int cardIndex = 0 ;
				foreach ( Row card in hand )
				{

					string option = "REQUEST_ASSISTANCE_CARD\\" + playerID + "\\" + cardIndex ;
					string type = card.Get<Text>("type") ;
					int iconCount = (int) card.Get<Number>("iconcount") ;
					string icon = card.Get<Text>("icon") ;
					_CheckOption( option, "Use " + policeName + " card: " + type + " - " + iconCount + " " + icon ) ;
					option = "UNCOMMIT_ASSISTANCE_CARD\\" + playerID + "\\" + cardIndex ;
					_CheckOption( option, "Unselect " + policeName + " card: " + type + " - " + iconCount + " " + icon ) ;
					cardIndex ++ ;
				}
			}
			_CheckOption( "COMMIT_DONUT", "Use +1 donut for +1 Chance" ) ;
			_CheckOption( "UNCOMMIT_DONUT", "Cancel 1 donut use" ) ;
			_CheckOption( "DO_INVESTIGATE", "INVESTIGATE!!!" ) ;
		}
			break;
		//=================================
		case "discardExcess":
		// All four discard phases share one builder, which reads the hand of the game's
		// discardPlayer.
		case "discardInjury":
		case "discardRugged":
		case "discardTransfer":
			_DiscardMode();
			break;

		//=================================
		case "organized_choice":
			// Uses the same DISCARD_FROM_HAND command as the discard phases, but over the fresh
			// card pool.
			_DiscardFreshMode();
			break;


		//=================================
		case "chooseReward":
			_CheckOption("CHOOSE_REWARD_A","Choose Reward A");
			_CheckOption("CHOOSE_REWARD_B","Choose Reward B");
			break;

		//=================================
		case "eventLeaveOrBury":
			_CheckOption("BURY_EVENT","Bury this event card");
			_CheckOption("LEAVE_EVENT","Leave this event card");
			break;
			
		//=================================
		case "chooseInvestigationDeck":
			_CheckOption("CHOOSE_PEEK_DECK\\weapon","Peek at Murder Weapon");
			_CheckOption("CHOOSE_PEEK_DECK\\witness","Peek at Witnesses");
			_CheckOption("CHOOSE_PEEK_DECK\\crimescene","Peek at Crime Scene");
			_CheckOption("CHOOSE_PEEK_DECK\\morgue","Peek at Morgue");
			break;

		case "choosePolice":
			_CheckOption("BEGIN_GAME","Start the game!");
			// Number is converted through float to int, truncating. With 2 players this proposes
			// every name for player1 and player2, two unchoose options and BEGIN_GAME, before
			// permission filtering.
			var playerCount = (int)(float)useState.state["game"].First().Get<Number>("playerCount");
			for ( int i = 0 ; i < playerCount ; i ++  )
			{
				foreach ( string policeName in s_selectPoliceNames )
				{
					_CheckOption("CHOOSE_POLICE\\player"+(i+1) + "\\" + policeName, "Player "+(i+1)+" select " + policeName);
				}
			}

			for ( int i = 0 ; i < playerCount ; i ++ )
			{
				_CheckOption("UNCHOOSE_POLICE\\player"+(i+1), "Player "+(i+1) + " unchoose");
			}
			break;

		case "resourceful_choice":
			_CheckOption("CHOICE_RESOURCEFUL_PUNKS","Resourceful: Choose to add 2 punks");
			_CheckOption("CHOICE_RESOURCEFUL_EVENT","Resourceful: Choose to draw event");
			break;

		case "thorough_choice":
			_CheckOption("CHOICE_THOROUGH_SHUFFLE","Thorough: Shuffle the investigation deck");
			_CheckOption("CHOICE_THOROUGH_DONTSHUFFLE","Thorough: Don't shuffle the investigation deck");
			break;

		case "committed_choice":
			_CheckOption("CHOICE_COMMITTED_ALLOWEVENT","Committed: Allow the Event");
			_CheckOption("CHOICE_COMMITTED_CANCELEVENT","Committed: spend 1 donut to Cancel the Event");
			break;

		case "rugged_choice":
			_CheckOption("CHOICE_RUGGED_AVOIDHOSPITAL","Rugged: Discard 1 police card to avoid hospital");
			_CheckOption("CHOICE_RUGGED_GOTOHOSPITAL","Rugged: Go to hospital");
			break;
		case "intuition_choice":
			_CheckOption("CHOICE_INTUITION_BURY","Intuition: Bury event card");
			_CheckOption("CHOICE_INTUITION_LEAVE","Intuition: Leave event card");
			break ;
		case "insightful_choice":
			_CheckOption("CHOICE_INSIGHTFUL_BURYA","Insightful: Bury Circumstance A");
			_CheckOption("CHOICE_INSIGHTFUL_BURYB","Insightful: Bury Circumstance B");
			break ;
		case "cityknowledge_choice":
			_CheckOption("CHOICE_CITYKNOWLEDGE_NOREROLL","City Knowledge: Don't re-roll punks");
			// The no-reroll choice plus one reroll candidate per hood from 1 to 6.
			for ( int i = 1 ; i <= 6 ; i ++ )
			{
				_CheckOption("CHOICE_CITYKNOWLEDGE_REROLL\\"+i,"City Knowledge: Re-roll punk in Hood #"+i);
			}
			break ;

		case "placePunksAirSupport" :
		{
			_CheckOption("DONT_AIR_SUPPORT_PUNK_PLACEMENT_REROLL", "Don't re-roll punk placement via Air Support" ) ;
			// Every card of every player yields one candidate per landing combination; see
			// _BuildPlacePunksAirSupportOptions.
			List<Row> players = useState.state["players"].Get() ;
			foreach ( Row player in players )
			{
				string policeName =(string) player.Get<Row>("police").Get<Text>("id") ;
				List<Row>hand = (List<Row>) player.Get<Group<Row>>("hand") ;
				foreach ( Row card in hand )
				{
					_BuildPlacePunksAirSupportOptions ( useState, policeName, card ) ;
				}
			}
		}
			break ;

		case "punksAirSupport" :
		{
			// Each card in any player's hand can pay for air support and is keyed by its "index"
			// field. The decline option is always proposed.
			List<Row> players = useState.state["players"].Get() ;
			foreach ( Row player in players )
			{
				string policeName =(string) player.Get<Row>("police").Get<Text>("id") ;
				List<Row>hand = (List<Row>) player.Get<Group<Row>>("hand") ;
				int cardIndex = 0 ;
				foreach ( Row card in hand )
				{
					string type = card.Get<Text>("type") ;
					string option = "AIR_SUPPORT_BUST_PUNKS\\" + (int)card.Get<Number>("index");
					int iconCount = (int) card.Get<Number>("iconcount") ;
					string icon = card.Get<Text>("icon") ;
					_CheckOption( option, "Request Air Support: " + policeName + " card: " + type + " - " + iconCount + " " + icon ) ;
					cardIndex ++ ;
				}
			}
			_CheckOption( "DONT_AIR_SUPPORT_BUST_PUNKS", "No Air Support needed" ) ;
		}
			break ;
		
		case "emergencyAirSupport" :
		{
			List<Row> players = useState.state["players"].Get() ;
			foreach ( Row player in players )
			{
				string policeName =(string) player.Get<Row>("police").Get<Text>("id") ;
				List<Row>hand = (List<Row>) player.Get<Group<Row>>("hand") ;
				int cardIndex = 0 ;
				foreach ( Row card in hand )
				{
					string type = card.Get<Text>("type") ;
					string option = "AIR_SUPPORT_EMERGENCY\\" + (int)card.Get<Number>("index");
					int iconCount = (int) card.Get<Number>("iconcount") ;
					string icon = card.Get<Text>("icon") ;
					_CheckOption( option, "Request Air Support: " + policeName + " card: " + type + " - " + iconCount + " " + icon ) ;
					cardIndex ++ ;
				}
			}
			_CheckOption( "DONT_AIR_SUPPORT_EMERGENCY", "No Air Support needed" ) ;
		}
			break ;



		case "surveillance_choice":
			_CheckOption("SURVEILLANCE_BURYA","Surveillance: Bury Event #1");
			_CheckOption("SURVEILLANCE_BURYB","Surveillance: Bury Event #2");
			break ;
		case "allocateResources":
		{
			// Every pending resource is paired with every player, so 2 resources and 3 players
			// give 6 candidates.
			List<Row> resources = (List<Row>) useState.state["game"].First().Get<Group<Row>>("allocateResources");
			List<Row> players = useState.state["players"].Get() ;
			foreach ( Row resource in resources )
			{
				string type = resource.Get<Text>("type") ;
				int iconcount = (int) resource.Get<Number>("iconcount") ;
				string icon = resource.Get<Text>("icon") ;
				foreach ( Row player in players )
				{
					_CheckOption( "ALLOCATE_RESOURCE\\" + (int)resource.Get<Number>("index") + "\\" + (string) player.Get<Text>("playerID"), "Allocate Resource: " + type + " - " + iconcount + " " + icon + " to " + (string)player.Get<Row>("police").Get<Text>("id") ) ;
				}
			}
		}
			break ;

		case "donutRun":
		{
			List<Row> players = useState.state["players"].Get() ;
			foreach ( Row player in players )
			{
				_CheckOption( "ALLOCATE_DONUT\\" + (string)player.Get<Text>("playerID"), "Donut Run: Give donut to :" + (string)player.Get<Row>("police").Get<Text>("id") ) ;
			}
		}
			break ;

		case "requestAssistance":
		{
			_CheckOption( "CANCEL_REQUEST_ASSISTANCE", "Cancel Request Assistance" ) ;
			List<Row> players = useState.state["players"].Get() ;
			foreach ( Row player in players )
			{
				_CheckOption( "CHOOSE_REQUEST_ASSISTANCE_PLAYER\\" + (string)player.Get<Text>("playerID"), "Request Assistance:" + (string)player.Get<Row>("police").Get<Text>("id") ) ;
				_CheckOption( "UNCHOOSE_REQUEST_ASSISTANCE_PLAYER\\" + (string)player.Get<Text>("playerID"), "Do not Request Assistance:" + (string)player.Get<Row>("police").Get<Text>("id") ) ;
			}
			_CheckOption( "COMPLETE_REQUEST_ASSISTANCE", "Do it! (Request Assistance)" ) ;
		}
			break ;

		case "officerAssistance":
		{
			_CheckOption( "CANCEL_OFFICER_ASSISTANCE", "Cancel Officer Assistance" ) ;
			// All officers are listed, not only alive ones, and each gets one candidate per
			// location in the list below.
			List<Row> officers = useState.state["officers"].Get() ;
			foreach ( Row officer in officers )
			{
				string [] locations =  new string [] {
					"1 Hood",
					"2 Hood",
					"3 Hood",
					"4 Hood",
					"5 Hood",
					"6 Hood",
					"Police Station",
					"stickel",
					"3n",
					"colfax1",
					"colfax2" } ;
				foreach ( string location in locations )
				{
					int index = (int) officer.Get<Number>("index") ;
					_CheckOption( "ALLOCATE_OFFICER\\" + index + "\\" + location, "Move Officer #" + index + " to " + location ) ;
				}
			}
			_CheckOption( "OFFICER_ASSISTANCE_COMPLETE", "Do it! (Officer Assistance)" ) ;
		}
			break ;

		case "choosePerspectiveDeck":
			_CheckOption("CHOOSE_PERSPECTIVE_DECK\\weapon","Fresh Perspective: Murder Weapon");
			_CheckOption("CHOOSE_PERSPECTIVE_DECK\\witness","Fresh Perspective: Witnesses");
			_CheckOption("CHOOSE_PERSPECTIVE_DECK\\crimescene","Fresh Perspective: Crime Scene");
			_CheckOption("CHOOSE_PERSPECTIVE_DECK\\morgue","Fresh Perspective: Morgue");
			break ;
		case "reshufflePerspectiveDeckYesNo":
			_CheckOption("RESHUFFLE_PERSPECTIVE_DECK_YES","Reshuffle Deck");
			_CheckOption("RESHUFFLE_PERSPECTIVE_DECK_NO","Don't Reshuffle Deck");
			break ;

		case "crimeWave":
		{
			// One candidate per hood from 1 to 6.
			for ( int i = 1 ; i <= 6 ; i ++ )
			{
				_CheckOption( "CRIME_WAVE_CHOOSE_HOOD\\" + i, "Choose Crime Wave Hood #" + i ) ;
			}
		}
			break ;

		case "overburdenedChoice":
			_CheckOption("OVERBURDENED_CHOICE_OFFICERS","Overburdened: remove 2 officers");
			_CheckOption("OVERBURDENED_CHOICE_PUNKS","Overburdened: add 2 punks");
			break;

		case "overburdenedRemoveOfficers":
			{
			// One removal candidate per officer, whatever their status.
			List<Row> officers = useState.state["officers"].Get() ;
			foreach ( Row officer in officers )
			{
				int index = (int) officer.Get<Number>("index") ;
				_CheckOption( "OVERBURDENED_REMOVE_OFFICER\\" + index, "Remove officer#" + index ) ;
			}
			}
			break;

		case "problemsInTheHoodChoice":
			_CheckOption("PITH_CHOICE_ADD","Problems in the Hood: add 3 punks");
			_CheckOption("PITH_CHOICE_REMOVE","Problems in the Hood: reduce punk supply");
			break;

		case "optionalTraining":
			{
			List<Row> players = useState.state["players"].Get() ;
			foreach ( Row player in players )
			{
				string playerID = (string)player.Get<Text>("playerID") ;
				string police = (string)player.Get<Row>("police").Get<Text>("id") ;
				_CheckOption( "OPTIONAL_TRAINING_CHOOSE_PLAYER\\" + playerID, "Select " + police + " for training" ) ;
				_CheckOption( "OPTIONAL_TRAINING_UNCHOOSE_PLAYER\\" + playerID, "Unselect " + police + " for training" ) ;
			}
			_CheckOption( "OPTIONAL_TRAINING_COMPLETE", "Do It! (Optional Training)" ) ;
			}
			break ;

		case "dedicatedOfficer":
			{
			List<Row> officers = useState.state["officers"].Get() ;
			foreach ( Row officer in officers )
			{
				int index = (int) officer.Get<Number>("index") ;
				_CheckOption( "DEDICATED_OFFICER\\" + index, "Dedicated Officer: Remove punks by removing Officer#" + index) ;
			}
			_CheckOption( "DEDICATED_OFFICER_NONE","Dedicated officer: Do nothing" ) ;
			}
			break ;

		case "officerDown":
			{
			// Every officer is paired with each of the 6 bad hoods.
			List<Row> officers = useState.state["officers"].Get() ;
			foreach ( Row officer in officers )
			{
				int index = (int) officer.Get<Number>("index") ;
				for ( int i = 1; i <= 6; i ++ )
				{
					_CheckOption( "OFFICER_DOWN\\" + index + "\\" + i, "Officer #" + index + " down in Bad Hood #" + i ) ;
				}
			}
			}
			break ;

		case "preventGasExplosionWithAirSupport" :
			{
			// Any player's card can stop the explosion and is keyed by its "index" field; allowing
			// the explosion is always proposed.
			List<Row> players = useState.state["players"].Get() ;
			foreach ( Row player in players )
			{
				string policeName =(string) player.Get<Row>("police").Get<Text>("id") ;
				List<Row>hand = (List<Row>) player.Get<Group<Row>>("hand") ;
				int cardIndex = 0 ;
				foreach ( Row card in hand )
				{
					string type = card.Get<Text>("type") ;
					string option = "AIR_SUPPORT_STOP_EXPLOSION\\" + (int)card.Get<Number>("index");
					int iconCount = (int) card.Get<Number>("iconcount") ;
					string icon = card.Get<Text>("icon") ;
					_CheckOption( option, "Stop Explosion with Air Support: " + policeName + " card: " + type + " - " + iconCount + " " + icon ) ;
					cardIndex ++ ;
				}
			}
			_CheckOption( "AIR_SUPPORT_DONT_STOP_EXPLOSION", "Allow the explosion" ) ;
			}
			break ;

		case "dedicatedOfficerAirSupport" :
		{
			// Any player's card can pay for the reroll; declining is always proposed.
			List<Row> players = useState.state["players"].Get() ;
			foreach ( Row player in players )
			{
				string policeName =(string) player.Get<Row>("police").Get<Text>("id") ;
				List<Row>hand = (List<Row>) player.Get<Group<Row>>("hand") ;
				int cardIndex = 0 ;
				foreach ( Row card in hand )
				{
					string type = card.Get<Text>("type") ;
					string option = "AIR_SUPPORT_REROLL_DEDICATED_OFFICER\\" + (int)card.Get<Number>("index");
					int iconCount = (int) card.Get<Number>("iconcount") ;
					string icon = card.Get<Text>("icon") ;
					_CheckOption( option, "Reroll cleaned-up-hood with Air Support: " + policeName + " card: " + type + " - " + iconCount + " " + icon ) ;
					cardIndex ++ ;
				}
			}
			_CheckOption( "AIR_SUPPORT_DONT_REROLL_DEDICATED_OFFICER", "Don't reroll cleaned-up-hood" ) ;
		}
			break ;

		case "handleCarTheft":
			{
				// Only the current player's cards can handle the stolen car.
				Row game = useState.state["game"].First();
				List<Row>emergencyHand = (List<Row>) game.Get<Row>("currentPlayer").Get<Group<Row>>("hand");
				foreach ( Row card in emergencyHand )
				{
					string type = card.Get<Text>("type") ;
					string option = "HANDLE_CAR_THEFT\\" + (int)card.Get<Number>("index");
					int iconCount = (int) card.Get<Number>("iconcount") ;
					string icon = card.Get<Text>("icon") ;
					_CheckOption( option, "Handle Stolen Car using card: " + type + " - " + iconCount + " " + icon ) ;
				}
			}
			// Although it sits outside the braces, this still belongs to the handleCarTheft case
			// and is proposed every time.
			_CheckOption( "CANCEL_HANDLE_CAR_THEFT", "Cancel handle Stolen Car" ) ;
			break ;

		}
	}

	/// <summary>
	/// Proposes, for one card, a reroll of each subset of this turn's first three punk placements.
	/// The label shows the hood numbers from recentPunkPlacement, and the command carries the card
	/// index and the landing code.
	/// </summary>
	private void _BuildPlacePunksAirSupportOptions( GameState state, string owner, Row card )
	{
		// Each code lists which of the first three placements to reroll. Order is ignored in the
		// label because digits are checked as 1, 2, 3.
		string [] landings = new string [] { "1","2","3","12","23","31","123" } ;

		List<Number>thisTurnsPlacements = (List<Number>) state.state["game"].First().Get<Group<Number>>("recentPunkPlacement") ;
		int thisTurnsIndices = thisTurnsPlacements.Count ;

		foreach ( string landing in landings )
		{
			string option = string.Empty ;
			string renderOption = string.Empty ;

			option = "DO_AIR_SUPPORT_PUNK_PLACEMENT_REROLL\\" +
				(int)card.Get<Number>("index") + "\\" + landing ;

			string type = card.Get<Text>("type") ;
			int iconCount = (int) card.Get<Number>("iconcount") ;
			string icon = card.Get<Text>("icon") ;

			string placementString = "<" ;
			string oldString = string.Empty ;

			// Digits beyond the recorded placements are skipped. With placements [4, 2] and
			// landing "123", the label becomes "< 4  2 >", while the command still ends in "123".
			if ( landing.Contains("1") && thisTurnsIndices >= 1 )
			{
				oldString = placementString ;
				placementString = oldString + " " + (int)(float)thisTurnsPlacements[0] + " " ;
			}

			if ( landing.Contains("2") && thisTurnsIndices >= 2 )
			{
				oldString = placementString ;
				placementString = oldString + " " + (int)(float)thisTurnsPlacements[1] + " " ;
			}

			if ( landing.Contains("3") && thisTurnsIndices >= 3 )
			{
				oldString = placementString ;
				placementString = oldString + " " + (int)(float)thisTurnsPlacements[2] + " " ;
			}

			// With no recorded placements, every landing shows "<>".
			placementString += ">" ;

			renderOption = "Reroll punks in " + placementString + " using " + owner + " card:" + type +
				" - " + iconCount + " " + icon ;

			_CheckOption( option, renderOption ) ;
		}
	}

	/// <summary>
	/// Offers each card in the current player's hand as a PLAY_POLICE_CARD candidate, keyed by its
	/// "index" field. It is used in both the move and action phases.
	/// </summary>
	private void _CheckPoliceCards()
	{
		List<Row> currentHand = (List<Row>) useState.state["game"].First().Get<Row>("currentPlayer").Get<Group<Row>>("hand");
		foreach ( Row card in currentHand )
		{
			string type = card.Get<Text>("type") ;
			int iconCount = (int) card.Get<Number>("iconcount") ;
			string icon = card.Get<Text>("icon") ;
			_CheckOption( "PLAY_POLICE_CARD\\" + (int)card.Get<Number>("index"),
				"Play card: " + type + " - " + iconCount + " " + icon ) ;
		}
	}

	/// <summary>
	/// Lists the discardPlayer's hand, one DISCARD_FROM_HAND candidate per card, keyed by the card
	/// "index" field.
	/// </summary>
	private void _DiscardMode()
	{
		List<Row> discardPile = (List<Row>) useState.state["game"].First().Get<Row>("discardPlayer").Get<Group<Row>>("hand");
		foreach ( Row card in discardPile )
		{
			string type = card.Get<Text>("type") ;
			int iconCount = (int) card.Get<Number>("iconcount") ;
			string icon = card.Get<Text>("icon") ;
			_CheckOption( "DISCARD_FROM_HAND\\" + (int)card.Get<Number>("index"),
				" Discard card: " + type + " - " + iconCount + " " + icon ) ;
		}
	}

	/// <summary>
	/// Lists freshPoliceCards. Choosing one means not taking it, and it reuses the
	/// DISCARD_FROM_HAND command.
	/// </summary>
	private void _DiscardFreshMode()
	{
		List<Row> discardPile = (List<Row>) useState.state["game"].First().Get<Group<Row>>("freshPoliceCards");
		foreach ( Row card in discardPile )
		{
			string type = card.Get<Text>("type") ;
			int iconCount = (int) card.Get<Number>("iconcount") ;
			string icon = card.Get<Text>("icon") ;
			_CheckOption( "DISCARD_FROM_HAND\\" + (int)card.Get<Number>("index"),
				" Do not take card: " + type + " - " + iconCount + " " + icon ) ;
		}
	}

	/// <summary>
	/// Lets the current player move another player one step. It adds entries directly, with no
	/// permission check, and only when it is this renderer's turn (or myTeam is -1), the player has
	/// "coordinator" and skill_coordinator_used is false.
	/// </summary>
	private void _CheckCoordinatorSkill()
	{
		Row game = useState.state["game"].First();
		Row currentPlayer = game.Get<Row>("currentPlayer") ;
		if ( myTeam != -1 && currentPlayer.Get<Text>("playerID") != "player" + myTeam )
		{
			return ;
		}
		List<Text> skills = (List<Text>)currentPlayer.Get<Group<Text>>("skills") ;
		if ( !skills.Contains("coordinator") || (bool)game.Get<Bool>("skill_coordinator_used") )
		{
			return ;
		}

		List<Row> players = useState.state["players"].Get() ;
		foreach ( Row player in players )
		{
			// The comparison is made as object so reference identity is used, excluding only the
			// current player's own row.
			if ( ((object)player) == ((object)currentPlayer) )
			{
				continue ;
			}

			// Distance 1; the other player's own street is then removed, so only real moves are
			// listed.
			List<string> possibleCoordinateDestinations = Helpers.PossibleMoveDestinations(
				useState, player.Get<Row>("street").Get<Text>("name"),1) ;

			foreach ( string street in possibleCoordinateDestinations )
			{
				if ( street != player.Get<Row>("street").Get<Text>("name") )
				{
					options.Add( "COORDINATE\\" + (string) player.Get<Text>("playerID") + "\\" + street ) ;
					renderOptions.Add("Coordinate: Move " + (string)player.Get<Row>("police").Get<Text>("id") + " to " + street ) ;
				}
			}
		}
	}

	/// <summary>
	/// Escort-van movement for the current player, added without a permission check. It applies
	/// only when the van event is active and the player has not moved yet.
	/// </summary>
	private void _CheckEscortMoves()
	{
		Row game = useState.state["game"].First();
		Row currentPlayer = game.Get<Row>("currentPlayer") ;
		if ( myTeam != -1 && currentPlayer.Get<Text>("playerID") != "player" + myTeam )
		{
			return ;
		}
		if ( !Helpers.IsSpecialEscortVan( useState ) )
		{
			return ;
		}
		string vanLocation = (string) useState.state["game"].First().Get<Row>("specialEscortVanLocation").Get<Text>("name") ;
		int range = Helpers.GetRange( useState ) ;

		//for my player
		if ( (bool)game.Get<Bool>("playerMoved") )
		{
			return ;
		}
		Row street = currentPlayer.Get<Row>("street") ;
		string playerLocation = street.Get<Text>("name") ;

		List<string> added = new List<string>();
		// Distances are tried from 1 up to the player's range, and added keeps only the first
		// distance at which a street appears. For example, if the van is reachable at r=2 and r=3,
		// only "MOVE_TO_ESCORT\van\2" is offered.
		for ( int r = 1 ; r <= range ; r++ )
		{
			List<string> possibleMoveDestinations = Helpers.PossibleMoveDestinations ( useState, playerLocation, r ) ;
			// Away from the van, the only offer is to join it. On the van's street, the offers are
			// to drive it to any other reachable street.
			if ( playerLocation != vanLocation && possibleMoveDestinations.Contains(vanLocation) )
			{
				if ( !added.Contains(vanLocation) )
				{
					options.Add("MOVE_TO_ESCORT\\" + vanLocation + "\\" + r ) ;
					renderOptions.Add("Move to Escort Van at " + vanLocation + "(" + r + ")" ) ;
					added.Add(vanLocation) ;
				}
			}
			else if ( playerLocation == vanLocation )
			{
				foreach ( string location in possibleMoveDestinations )
				{
					if ( location != playerLocation )
					{
						if ( !added.Contains(location) )
						{
							options.Add( "ESCORT_TO\\" + location + "\\" + r ) ;
							renderOptions.Add("Escort Van to " + location + "(" + r + ")" ) ;
							added.Add(location) ;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Same escort logic as _CheckEscortMoves, but for the support vehicle. It is bounded by
	/// supportVehicleMovesLeft instead of the player's range.
	/// </summary>
	private void _CheckSupportCarEscortMoves()
	{
		Row game = useState.state["game"].First();
		Row currentPlayer = game.Get<Row>("currentPlayer") ;
		if ( myTeam != -1 && currentPlayer.Get<Text>("playerID") != "player" + myTeam )
		{
			return ;
		}
		if ( !Helpers.IsSpecialEscortVan( useState ) )
		{
			return ;
		}
		
		string vanLocation = (string) useState.state["game"].First().Get<Row>("specialEscortVanLocation").Get<Text>("name") ;

		//for my support vehicle
		if ( (bool)game.Get<Bool>("supportVehicleMoved") )
		{
			return ;
		}
		int supportMovesLeft = (int)(float) game.Get<Number>("supportVehicleMovesLeft") ;
		Row  supportCar = game.Get<Row>("supportVehicle") ;
		// The cast to object makes this a plain reference null test on the row.
		if ( (object)supportCar == null )
		{
			return ;
		}
		string supportCarStreet = (string)supportCar.Get<Text>("name") ;

		List<string> added = new List<string>();
		// With 0 moves left the loop does not run and nothing is added.
		for ( int r = 1 ; r <= supportMovesLeft ; r++ )
		{
			List<string> possibleMoveDestinations = Helpers.PossibleMoveDestinations ( useState, supportCarStreet, r ) ;
			if ( supportCarStreet != vanLocation && possibleMoveDestinations.Contains(vanLocation) )
			{
				if ( !added.Contains(vanLocation) )
				{
					options.Add("SUPPORT_MOVE_TO_ESCORT\\" + vanLocation + "\\" + r ) ;
					renderOptions.Add("Support Vehicle Move to Escort Van at " + vanLocation + "(" + r + ")" ) ;
					added.Add(vanLocation) ;
				}
			}
			else if ( supportCarStreet == vanLocation )
			{
				foreach ( string location in possibleMoveDestinations )
				{
					if ( location != supportCarStreet )
					{
						if ( !added.Contains(location) )
						{
							options.Add( "SUPPORT_ESCORT_TO\\" + location + "\\" + r ) ;
							renderOptions.Add("Support Vehicle Escort Van to " + location + "(" + r + ")" ) ;
							added.Add(location) ;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Ordinary movement for the current player, added without a permission check and only on this
	/// renderer's turn (or myTeam -1).
	/// </summary>
	private void _CheckMoves()
	{
		Row game = useState.state["game"].First();
		Row currentPlayer = game.Get<Row>("currentPlayer") ;
		if ( myTeam != -1 && currentPlayer.Get<Text>("playerID") != "player" + myTeam )
		{
			return ;
		}
		Row street = currentPlayer.Get<Row>("street") ;
		string streetName = street.Get<Text>("name") ;

		// Once moved, the only option is to end movement where the player stands, sent as a MOVE
		// to the current street.
		if ( (bool)game.Get<Bool>("playerMoved") )
		{
			options.Add("MOVE\\" + streetName);
			renderOptions.Add("End Movement Phase at " + streetName);
		}
		else
		{
			int range = Helpers.GetRange( useState ) ;
			List<string> possibleMoveDestinations = Helpers.PossibleMoveDestinations ( useState, streetName, range ) ;
			foreach ( string destination in possibleMoveDestinations )
			{
				// A destination equal to the current street is still a MOVE command but is
				// labelled as ending the phase there.
				if ( destination != streetName )
				{
					options.Add("MOVE\\" + destination);
					renderOptions.Add("Move to " + destination);
				}
				else
				{
					options.Add("MOVE\\" + destination ) ;
					renderOptions.Add("End movement phase at " + destination ) ;
				}
			}
		}
	}

	/// <summary>
	/// Support-car moves to any other street within supportVehicleMovesLeft. Nothing is added
	/// without a support vehicle or after it has moved.
	/// </summary>
	private void _CheckSupportCarMoves()
	{
		Row game = useState.state["game"].First();
		Row currentPlayer = game.Get<Row>("currentPlayer") ;
		if ( myTeam != -1 && currentPlayer.Get<Text>("playerID") != "player" + myTeam )
		{
			return ;
		}
		Row  supportCar = game.Get<Row>("supportVehicle") ;
		if ( (object)supportCar == null ) return ;

		if ( (bool)game.Get<Bool>("supportVehicleMoved") )
		{
			return ;
		}
		string streetName = (string)supportCar.Get<Text>("name") ;
		int supportMovesLeft = (int)(float) game.Get<Number>("supportVehicleMovesLeft") ;

		List<string> possibleMoveDestinations = Helpers.PossibleMoveDestinations ( useState, streetName, supportMovesLeft ) ;
		foreach ( string destination in possibleMoveDestinations )
		{
			if ( destination != streetName )
			{
				options.Add("SUPPORT_MOVE\\" + destination);
				renderOptions.Add("Support Car Move to " + destination);
			}
		}
	}

	/// <summary>
	/// Adds the pair only if PleaseMayI approves it for myTeam against useState. Entries keep call
	/// order, which fixes the number a player types or the button index.
	/// </summary>
	private void _CheckOption( string option, string renderOption )
	{
		if ( mayI.PleaseMayI ( "A", myTeam, option, useState ) )
		{
			options.Add(option);
			renderOptions.Add(renderOption);
        }
    }

	/// <summary>
	/// Empty; the labels reach the client through GetButtons instead of the text buffer.
	/// </summary>
	private void _RenderAllOptions()
    {
    }

    /// <summary>
    /// Rewrites the whole buffer from useState in this order: header, chat, punks, emergencies,
    /// special events, officers, clue decks, investigation board, players, support vehicle,
    /// murderer, every hand, phase extras.
    /// </summary>
    private void _StateDisplay()
    {
		_ClearBuffer();

		_InitText();

		_RenderEventQueue();
		int crime = (int)(float) useState.state["game"].First().Get<Number>("crime") ;
		int date = (int)(float) useState.state["game"].First().Get<Number>("date") ;
		string currentPlayerPoliceName = (string)useState.state["game"].First().Get<Row>("currentPlayer")
            .Get<Row>("police").Get<Text>("id") ;
		int punks = (int)(float) useState.state["game"].First().Get<Number>("activePunks") ;
		int maxPunks = (int)(float) useState.state["game"].First().Get<Number>("maxPunks") ;

		_WriteLine( "Current Player: " + currentPlayerPoliceName );
		_WriteLine( "DATE: " + date + "        Crime Level:" + crime + " Punks in play: " + punks + "/" + maxPunks ) ;
		_WriteLine( "==============================================" );

		List<Row> staticLocations = useState.staticData.data["streets"].Get();
		List<Row> locations = useState.state["gameLocations"].Get();
		List<Row> activeGangs = useState.state["activeGangs"].Get();

        _DrawChat(useState);
		//info about current punk locations
		foreach (Row location in locations)
		{
            // Locations with no punks value are skipped entirely.
            if ( location.Get<Number>("punks") == null ) continue ;

			int punkCount = (int) location.Get<Number>("punks");
			string viaBlock = string.Empty ;
			// Finds a static street whose entries include this location; if several match, the
			// last one's name is used.
			foreach ( Row otherLocation in staticLocations )
			{
				if ( ((List<Row>)otherLocation.Get<Group<Row>>("entries")).Contains(
					location.Get<Row>("staticLocation") ))
				{
					viaBlock = " (via " + otherLocation.Get<Text>("name") + ") " ;
				}
			}
			// Locations with zero punks are not listed.
			if ( punkCount > 0 )
			{
				string gangString = string.Empty ;
				foreach ( Row gang in activeGangs )
				{
					// Only the first gang sharing the location's hood is named.
					if ( location.Get<Row>("staticLocation").Get<Number>("hood") == gang.Get<Number>("hood"))
					{
						gangString += "GANG: " + gang.Get<Text>("name") + " ";
						break;
					}
				}
				_WriteLine( gangString + punkCount + " Punks @ " + location.Get<Row>("staticLocation").Get<Text>("name") + viaBlock );
			}
		}

		//info about current emergency
		List<Row>currentEmergencies = useState.state["currentEmergencies"].Get();
		foreach ( Row emergency in currentEmergencies )
		{
			string title = emergency.Get<Row>("card").Get<Text>("title") ;
			bool urgent = (bool) emergency.Get<Bool>("urgent");

			Row locationThing = emergency.Get<Row>("location") ;
			string location = emergency.Get<Row>("location").Get<Text>("name") ;

			// Unlike the punk list, every matching entry and intersection is appended, so one
			// emergency can show several via suffixes.
			foreach ( Row otherLocation in staticLocations )
			{
				List<Row> entries = (List<Row>)otherLocation.Get<Group<Row>>("entries") ;
				if ( entries.Contains(locationThing) )
				{
					location += " (via " + otherLocation.Get<Text>("name") + ") " ;
				}

				//need intersections now, too
				List<Row> intersections = (List<Row>)otherLocation.Get<Group<Row>>("intersections");
				if ( intersections.Contains(locationThing) )
				{
					location += " (via " + otherLocation.Get<Text>("name") + ") " ;
				}
			}

			// A missing circumstance adds nothing; a hidden one shows a placeholder instead of its
			// title.
			bool hasCircumstance =  !( emergency.Get<Row>("circumstance") == null ) ;
			string circumstancesString = string.Empty ;
			if ( hasCircumstance )
			{
				if ( (bool)emergency.Get<Bool>("circumstanceHidden") )
				{
					circumstancesString = " <Unknown Circumstances>" ;
				}
				else
				{
					circumstancesString = " " + emergency.Get<Row>("circumstance").Get<Text>("title") ;
				}
			}
			if ( urgent )
			{
				_WriteLine("!! URGENT EMERGENCY !!: " + title + circumstancesString + " @ " + location ) ;
			}
			else
			{
				_WriteLine("EMERGENCY: " + title + circumstancesString + " @ " + location ) ;
			}
		}
		if ( Helpers.IsSpecialRiot(useState) )
		{
			_WriteLine( "!!! RIOT ON STICKEL AVENUE !!! with " +
				(int)(float)useState.state["game"].First().Get<Number>("specialRiotPunks") +
				" rioters!" ) ;
		}
		if ( Helpers.IsSpecialJailbreak(useState) )
		{
			_WriteLine( "!!! JAILBREAK !!! There are " +
				(int)(float)useState.state["game"].First().Get<Number>("specialJailbreakPunks") +
				" escapees on " +
				(string)useState.state["game"].First().Get<Row>("specialJailbreakLocation").Get<Text>("name") ) ;
		}
		if ( Helpers.IsSpecialAmok(useState) )
		{
			_WriteLine( "!!! DETAINEES ARE RUNNING AMOK IN THE POLICE STATION !!! There are " +
				(int)(float)useState.state["game"].First().Get<Number>("specialAmokPunks") +
				" detainees!" );
		}
		if ( Helpers.IsSpecialGasLeak(useState) )
		{
			_WriteLine( "!!! GAS LEAK AT WEST CALHOUN (calhoun1)!!!" );
		}
		if ( Helpers.IsSpecialCarTheft(useState) )
		{
			_WriteLine( "!!! STOLEN CAR is at "+
				(string) useState.state["game"].First().Get<Row>("specialCarTheftLocation").Get<Text>("name") ) ;
		}
		if ( Helpers.IsSpecialEscortVan(useState) )
		{
			_WriteLine( "!!! ESCORT VAN is at " +
				(string) useState.state["game"].First().Get<Row>("specialEscortVanLocation").Get<Text>("name") ) ;
		}


		//officer locations
		List<Row>officers = useState.state["officers"].Get();
		foreach ( Row officer in officers )
		{
			string officerName = "Officer #" + (int)(float) officer.Get<Number>("index");
			Row officerLocation = officer.Get<Row>("location") ;
			// Officers without a location are not listed.
			if ( officerLocation != null )
			{
				string suffix = string.Empty;
				if ( (string)officer.Get<Text>("status") == "down" )
				{
					suffix = "  OFFICER IS DOWN!!!!";
				}
				  _WriteLine( officerName + " is at " + officerLocation.Get<Text>("name") + suffix );
			}
		}

		int clueCount = 0 ;

		//morgue information
		Row gameRow = useState.state["game"].First();
		Row clueLocation ;
		string viaString = string.Empty;
		// Each of the four clue decks is shown only when its size is non-zero, with its known
		// cards and location.
		clueCount = (int)(float)gameRow.Get<Number>("clue_morgueDeckSize");
		if ( clueCount != 0 )
		{
			clueLocation = gameRow.Get<Row>("clue_morgueLocation");
			string knownCards = (string)gameRow.Get<Text>("knownCards_morgue") ;
			string toWrite = "Investigate Morgue (" + clueCount + " cards: " + knownCards + ") @ " +
				clueLocation.Get<Text>("name");
			foreach ( Row otherLocation in staticLocations )
			{
				if ( ((List<Row>)otherLocation.Get<Group<Row>>("entries")).Contains(
					clueLocation ))
				{
					viaString = " (via " + otherLocation.Get<Text>("name") + ") ";
				}
			}
			toWrite += viaString ;
			_WriteLine( toWrite );
		}
		//witness information
		clueCount = (int)(float)gameRow.Get<Number>("clue_witnessDeckSize");
		if ( clueCount != 0 )
		{
			clueLocation = useState.state["game"].First().Get<Row>("clue_witnessLocation");
			string knownCards = (string)gameRow.Get<Text>("knownCards_witness") ;
			string toWrite = "Investigate Witness (" + clueCount + " cards: " + knownCards + ") @ " + clueLocation.Get<Text>("name");
			foreach ( Row otherLocation in staticLocations )
			{
				if ( ((List<Row>)otherLocation.Get<Group<Row>>("entries")).Contains(
					clueLocation ))
				{
					viaString = " (via " + otherLocation.Get<Text>("name") + ") ";
				}
			}
			toWrite += viaString ;
			_WriteLine( toWrite );
		}
		//weapon information
		clueCount = (int)(float)gameRow.Get<Number>("clue_weaponDeckSize");
		if ( clueCount != 0 )
		{
			clueLocation = useState.state["game"].First().Get<Row>("clue_weaponLocation");
			string knownCards = (string)gameRow.Get<Text>("knownCards_weapon") ;
			string toWrite = "Investigate Weapon (" + clueCount + " cards: " + knownCards + ") @ " + clueLocation.Get<Text>("name");
			foreach ( Row otherLocation in staticLocations )
			{
				if ( ((List<Row>)otherLocation.Get<Group<Row>>("entries")).Contains(
					clueLocation ))
				{
					viaString = " (via " + otherLocation.Get<Text>("name") + ") ";
				}
			}
			toWrite += viaString ;
			_WriteLine( toWrite );
		}
		//crimescene information
		clueCount = (int)(float)gameRow.Get<Number>("clue_crimesceneDeckSize");
		if ( clueCount != 0 )
		{
			string knownCards = (string)gameRow.Get<Text>("knownCards_crimescene") ;
			clueLocation = useState.state["game"].First().Get<Row>("clue_crimesceneLocation");
			string toWrite = "Investigate Crime Scene  (" + clueCount + " cards: " + knownCards + ") @ " + clueLocation.Get<Text>("name");
			foreach ( Row otherLocation in staticLocations )
			{
				if ( ((List<Row>)otherLocation.Get<Group<Row>>("entries")).Contains(
					clueLocation ))
				{
					viaString = " (via " + otherLocation.Get<Text>("name") + ") ";
				}
			}
			toWrite += viaString ;
			_WriteLine( toWrite );
		}

		Group<Row>cluesFound = useState.state["game"].First().Get<Group<Row>>("cluesFound") ;

		// The investigation board section is omitted when cluesFound is null.
		if ( cluesFound != null )
		{
			_WriteLine("==============================================");
			_WriteLine("Investigation Board");
			List<Row>clues = (List<Row>)cluesFound ;
			foreach ( Row clue in clues )
			{
				_WriteLine( clue.Get<Text>("title") ) ;
			}
		}

		//players
		_WriteLine("==============================================");
		List<Row>players = useState.state["players"].Get();
		foreach ( Row player in players )
		{
			string police = player.Get<Row>("police").Get<Text>("id") ;
			string street = player.Get<Row>("street").Get<Text>("name") ;
			string upgrades = string.Empty ;

			// Each player has two optional upgrade slots; empty slots add nothing.
			if ( player.Get<Row>("upgrade1") != null )
			{
				upgrades += "Upgrade:" + player.Get<Row>("upgrade1").Get<Text>("type") + " " ;
			}
			if ( player.Get<Row>("upgrade2") != null )
			{
				upgrades += "Upgrade:" + player.Get<Row>("upgrade2").Get<Text>("type") + " " ;
			}


			int donuts = (int)(float)player.Get<Number>("donuts");
			string car = (string)player.Get<Text>("car") ;

			_WriteLine("POLICE: " + police + " @ " + street + " " + upgrades +  " Donuts:" + donuts + " Car:" + car );
			_ResetColor();
		}

		Row supportCar = useState.state["game"].First().Get<Row>("supportVehicle") ;
		if ( (object)supportCar != null )
		{
			_WriteLine( "SUPPORT VEHICLE: " + (string) supportCar.Get<Text>("name") ) ;
		}

		Number murdererHood = useState.state["game"].First().Get<Number>("murdererHood") ;
		// The murderer line appears only when murdererHood is set.
		if ( murdererHood != null )
		{
			_WriteLine( "==============================================" ) ;
			_WriteLine("!!!! THE MURDERER IS LOOSE IN HOOD # " + (int)(float) murdererHood + "!!!");
		}

		_WriteLine( "==============================================");
		_WriteLine( "Cards:" );
        // Lists every player's hand, not only this team's.
        foreach ( Row player in players )
		{
            List<Row>hand = (List<Row>) player.Get<Group<Row>>("hand");
			foreach ( Row card in hand )
			{
				string type = card.Get<Text>("type") ;
				int iconCount = (int) card.Get<Number>("iconcount") ;
				string icon = card.Get<Text>("icon") ;
				 _WriteLine( player.Get<Row>("police").Get<Text>("id") + ":" + type + " - " + iconCount + " " + icon ) ;
				_ResetColor();
			}
        }
        string phase = useState.state["game"].First().Get<Text>("phase");
        _WriteLine("==============================================");
        _WriteLine ( "Phase: " + phase ) ;
		
		//special render of a couple special options
		switch ( phase )
		{
		case "chooseReward":
            {
                _WriteLine("==============================================");
				string optionA = (string)useState.state["game"].First().Get<Text>("chooseReward_A");
				string optionB = (string)useState.state["game"].First().Get<Text>("chooseReward_B");
				_WriteLine( "Reward A: " + optionA);
				_WriteLine( "Reward B: " + optionB );
			}
			break ;
		case "bustpunks":
            {
                _WriteLine("==============================================");
				int targetAttempts = Helpers.GetArrestAttempts ( useState ) ;
				int targetChance = Helpers.GetArrestChance( useState ) ;
				_WriteLine( "Arrest Attempts:" + targetAttempts + "\tArrest Chance:" + targetChance ) ;
            }
			break ;
		case "emergency":
            {
                _WriteLine("==============================================");
				int effectiveAttempts = Helpers.GetEmergencyAttemptsConsideringKnownCircumstances ( useState ) ;
				int effectiveChance = Helpers.GetEmergencyChanceConsideringKnownCircumstances ( useState ) ;
				_WriteLine( "Handle Attempts:" + effectiveAttempts + "\tHandle Chance:" + effectiveChance ) ;
			}
			break ;
		case "investigate":
            {
                _WriteLine("==============================================");
				int effectiveAttempts = Helpers.GetInvestigateAttempts ( useState ) ;
				_WriteLine( "Investigate Attempts:" + effectiveAttempts) ;
				}
			break ;
		case "intuition_choice":
		case "eventLeaveOrBury":
            {
                _WriteLine("==============================================");
				// Both phases show the peeked card index, only the label differs.
				string title = phase == "intuition_choice" ? "Intuition" : "LeaveOrBury" ;
				int peekCardIndex = (int)(
					float)useState.state["game"].First().Get<Number>("peekCard");
				_WriteLine( title + " Card: " + peekCardIndex);
            }
			break ;
		case "surveillance_choice":
            {
                _WriteLine("==============================================");
				int cardAIndex = (int)(
					float)useState.state["game"].First().Get<Number>("surveillanceCard_A");
				int cardBIndex = (int)(
					float)useState.state["game"].First().Get<Number>("surveillanceCard_B");
				_WriteLine( "Surveillance Card A: " + cardAIndex);
				_WriteLine( "Surveillance Card B: " + cardBIndex);
            }
			break ;
		case "insightful_choice":
            {
                _WriteLine("==============================================");
				int cardAIndex = (int)(
					float)useState.state["game"].First().Get<Number>("circumstanceCard_A");
				int cardBIndex = (int)(
					float)useState.state["game"].First().Get<Number>("circumstanceCard_B");
				_WriteLine( "Insightful Card A: " + cardAIndex);
				_WriteLine( "Insightful Card B: " + cardBIndex);
            }
			break ;
		}
    }

    /// <summary>
    /// Writes each chat entry as "Chat: player: text" in stored order.
    /// </summary>
    private void _DrawChat ( GameState state )
    {
        List<Row> chats = state.state["chat"].Get();
        foreach ( Row chat in chats )
        {
            _WriteLine( "Chat: " + (string)chat.Get<Text>("player") + ": " + (string)chat.Get<Text>("chat")) ;
        }
    }

	/// <summary>
	/// Replaces the buffer with the cop selection screen, listing only players whose police row is
	/// set.
	/// </summary>
	private void _ChoosePoliceDisplay()
	{
		 _ClearBuffer();

		_InitText();

		_WriteLine( "CHOOSE YOUR COP!") ;

		List<Row>players = useState.state["players"].Get() ;
		foreach ( Row player in players )
		{
			Row police = player.Get<Row>("police") ;
			if ( (object)police != null )
			{
				_WriteLine((string)player.Get<Text>("playerID") + " has chosen " + (string)police.Get<Text>("id"));
			}
		}
	}

    /// <summary>
    /// Static and public, so it clears the buffer shared by every instance.
    /// </summary>
    public static void _InitText()
    {
        _ClearBuffer();
    }

	private void _GameOverSequence(string ev)
	{
		_WriteLine(ev);
		_WriteLine("GAME OVER!!!!");
	}

	/// <summary>
	/// Drops events containing "server_" and the exact event "ACTION_COMPLETE"; everything else is
	/// kept in arrival order.
	/// </summary>
	private void _AddToEventQueue(string ev)
	{
		if ( ev.Contains("server_") ) return;
		if ( ev == "ACTION_COMPLETE" ) return ;
		eventQueue.Add(ev) ;
	}

	/// <summary>
	/// Returns the live list itself, so callers see later additions and any change they make
	/// affects this renderer.
	/// </summary>
	public List<string> GetEventQueue()
	{
		return eventQueue ;
	}

	private void _RenderEventQueue()
	{
	}

	/// <summary>
	/// Appends a bare line break to the shared buffer.
	/// </summary>
	private static void _WriteLine()
	{
        theGiantBuffer += "\n";
    }

	/// <summary>
	/// Appends the text followed by a line break to the shared buffer.
	/// </summary>
	private static void _WriteLine(string line)
	{
        theGiantBuffer += line;
        theGiantBuffer += "\n";
    }

	/// <summary>
	/// Appends text without a line break, used for the "&gt;" input prompt.
	/// </summary>
	private static void _Write(string line)
	{
        theGiantBuffer += line;
    }

    /// <summary>
    /// Empties the shared buffer for every instance.
    /// </summary>
    private static void _ClearBuffer()
    {
        theGiantBuffer = string.Empty;
    }

	/// <summary>
	/// Has no body; calls to it leave the buffer unchanged.
	/// </summary>
	private static void _ResetColor()
	{
	}

    /// <summary>
    /// Alphabet used to build random chat text.
    /// </summary>
    static readonly string[] letters = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O", "P", "Q", "R", "S", "T", "U", "V", "W", "X", "Y", "Z" };

    /// <summary>
    /// Returns the live label list; it is replaced, not updated, on each recalculation, so a
    /// reference held across updates goes stale.
    /// </summary>
    public List<string> GetButtons()
    {
        return renderOptions;
    }

    /// <summary>
    /// Unity's integer Random.Range excludes its upper bound, so the result has 10 to 19 letters,
    /// each drawn from all 26 entries of letters.
    /// </summary>
    private string _RandomChatString()
    {
        string ret = string.Empty;
        int length = UnityEngine.Random.Range(10, 20);
        for (int i = 0; i < length; i++)
        {
            ret += letters[UnityEngine.Random.Range(0,letters.Length)];
        }
        return ret;
    }
}
