using System;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;

namespace Precinct
{
	public class Precinct_MayI : MayI
	{
		public bool PleaseMayI(string team, int player, string request, GameState state)
		{
			// Requests arrive as backslash-separated tokens; tokens[0] names the command and the
			// rest are its arguments. For example, a MOVE to a street arrives as two tokens. The
			// verbatim string holds a single backslash.
			var tokens = request.Split( System.Convert.ToChar( @"\" ) );
			var game = state.state["game"].First();
			var currentPlayer = game.Get<Row>( "currentPlayer" );

			// The turn-ownership check runs before any command rule. A request from a player whose
			// turn it is not is refused here, whatever its command, unless _AmIAllowedToAct lets
			// it through.
			if ( !_AmIAllowedToAct( team, player, tokens, state ) )
			{
				return false;
			}

			switch ( tokens[0] )
			{
				case "server_DRAW_EVENT":
				case "server_TEST_FOR_GANGS":
				case "server_END_ACTION":
				case "server_CHECK_HAND_LIMIT":
				case "server_NEW_TURN":
				case "server_EMERGENCY_REWARD":
				case "server_CHECK_DISCARDS_DONE":
				case "server_WAIT_FOR_REWARD_REDEMPTION":
				case "server_SECOND_HALF_OF_BUST_PUNKS":
				case "server_SECOND_HALF_OF_EMERGENCY":
				case "server_CHECK_FOR_EMERGENCY_AIR_SUPPORT":
				case "server_CHECK_FOR_BUSTPUNKS_AIR_SUPPORT":
				case "server_CHECK_FOR_REROLLPUNKS_AIR_SUPPORT":
				case "server_TEST_FOR_GAS_LEAK_SOLVED":
				case "server_SECOND_HALF_OF_DRAW_EVENT":
				case "server_CHECK_DEDICATED_OFFICER_AIR_SUPPORT":
				case "server_REDO_DEDICATED_OFFICER":
				case "server_TEST_FOR_CRIME_GAME_OVER":
					// These steps are driven by the server's own flow. Player 0 is the server, so
					// no seated player may trigger them.
					return player == 0; // only server may act

				case "UPDATE_USER_CONTROL":
					// Only player 1 may update user control, and only with exactly one argument.
					if ( player == 1 )
					{
						if ( tokens.Length == 2 )
						{
							return true;
						}
					}
					break;

				case "CHAT":
					if ( tokens.Length == 2 )
					{
						return true;
					}
					break;

				case "COORDINATE":
					if ( tokens.Length != 3 )
					{
						return false;
					}
					//test that the "currentPlayer" has the "coordinator" skill and hasn't already used it
					var skills = (System.Collections.Generic.List<Text>)currentPlayer.Get<Group<Text>>( "skills" );
					if ( !skills.Contains( (Text)"coordinator" ) )
					{
						return false;
					}

					// Coordination can be used only once, as recorded by the game flag.
					if ( (bool)game.Get<Bool>( "skill_coordinator_used" ) )
					{
						return false;
					}

					//get target
					var target = state.state["players"].Where( "playerID", tokens[1] ).First();
					if ( target == null )
					{
						return false;
					}
					// Coordination must target another player.
					if ( target == currentPlayer )
					{
						return false;
					}

					//make sure targetStreet is within 1 block of its street
					var tarCurStreet = (string)target.Get<Row>( "street" ).Get<Text>( "name" );
					var possibleStreets = Helpers.PossibleMoveDestinations( state, tarCurStreet, 1 );
					// The target street must be within 1 block of where the target player stands.
					if ( possibleStreets.Contains( tokens[2] ) )
					{
						return true;
					}

					break;

				case "MOVE":
					if ( tokens.Length != 2 )
					{
						return false;
					}

					//player has "move" action and "move" is the toStreet
					if ( game.Get<Text>( "phase" ) != "move" )
					{
						return false;
					}

					var toStreet = tokens[1];
					var fromStreet = ( string )currentPlayer.Get<Row>( "street" ).Get<Text>( "name" );

					// check if the player has already moved this turn, and do not let them move again
					if ( (bool)game.Get<Bool>( "playerMoved" ) && toStreet != fromStreet )
					{
						return false;
					}

					// Numbers are converted to float and then truncated to int. A stored speed of
					// 2.0 becomes 2.
					int speed = (int)(float)currentPlayer.Get<Number>( "speed" );
					int committedDonuts = (int)(float)game.Get<Number>( "committedDonuts" );
					int upgradeSpeeds = 0;

					var upgrade1 = currentPlayer.Get<Row>( "upgrade1" );
					var upgrade2 = currentPlayer.Get<Row>( "upgrade2" );
					// Each of the two upgrade slots may be empty. Only a slot whose type is
					// "speed" adds a block.
					if ( upgrade1 != null && upgrade1.Get<Text>( "type" ) == "speed" )
					{
						upgradeSpeeds += 1;
					}
					if ( upgrade2 != null && upgrade2.Get<Text>( "type" ) == "speed" )
					{
						upgradeSpeeds += 1;
					}

					var committedFastResponseCards = (System.Collections.Generic.List<Row>)game.Get<Group<Row>>( "committedFastResponseCards" );
					// Each committed fast response card adds 2 to the reach, so two cards add 4.
					int fastResponseBonus = committedFastResponseCards.Count * 2;

					// The reach is the sum of base speed, committed donuts, one per speed upgrade
					// and two per committed fast response card. For example, speed 2 + 1 donut + 1
					// speed upgrade + 1 card (2) gives 6 blocks from the current street.
					var possibleStreets2 = Helpers.PossibleMoveDestinations( state, fromStreet, speed + committedDonuts + upgradeSpeeds + fastResponseBonus );
					if ( !possibleStreets2.Contains( toStreet ) )
					{
						return false;
					}

					return true;

				case "SUPPORT_MOVE":
					if ( tokens.Length != 2 )
					{
						return false;
					}

					if ( game.Get<Text>( "phase" ) != "move" )
					{
						return false;
					}
					// Support moves need a support vehicle in play that has not yet moved this
					// turn.
					if ( game.Get<Row>( "supportVehicle" ) == null )
					{
						return false;
					}
					if ( (bool)game.Get<Bool>( "supportVehicleMoved" ) )
					{
						return false;
					}

					var supportVrToStreet = tokens[1];
					var supportVrCurStreet = (string)game.Get<Row>( "supportVehicle" ).Get<Text>( "name" );
					int supportVrSpeed = (int)(float)game.Get<Number>( "supportVehicleMovesLeft" );
					// The support vehicle's reach is its remaining moves.
					var supportVrPossibleStreets = Helpers.PossibleMoveDestinations( state, supportVrCurStreet, supportVrSpeed );
					if ( !supportVrPossibleStreets.Contains( supportVrToStreet ) )
					{
						return false;
					}

					return true;

				case "CHANGECAR":
					// Changing car is allowed only on street "3n", during the move phase, before
					// the player has moved.
					if ( currentPlayer.Get<Row>( "street" ).Get<Text>( "name" ) != "3n" )
					{
						return false;
					}

					if ( game.Get<Text>( "phase" ) != "move" )
					{
						return false;
					}

					if ( (bool)game.Get<Bool>( "playerMoved" ) )
					{
						return false;
					}

					return true;

				case "COMMIT_DONUT":
					if ( game.Get<Text>( "phase" ) != "move" && game.Get<Text>( "phase" ) != "emergency" && game.Get<Text>( "phase" ) != "bustpunks" && game.Get<Text>( "phase" ) != "investigate" )
					{
						return false;
					}

					var donuts = (int)(float)currentPlayer.Get<Number>( "donuts" );
					var committedDonuts2 = (int)(float)game.Get<Number>( "committedDonuts" );

					// A donut can be committed only while the player holds more donuts than are
					// already committed. For example, 3 held and 2 committed allows one more.
					if ( donuts > committedDonuts2 )
					{
						return true;
					}

					break;

				case "UNCOMMIT_DONUT":
					if ( game.Get<Text>( "phase" ) != "move" && game.Get<Text>( "phase" ) != "emergency" && game.Get<Text>( "phase" ) != "bustpunks" && game.Get<Text>( "phase" ) != "investigate" )
					{
						return false;
					}

					var committedDonuts3 = (int)(float)game.Get<Number>( "committedDonuts" );

					// Uncommitting needs at least one committed donut.
					if ( committedDonuts3 > 0 )
					{
						return true;
					}

					break;

				case "END_ACTION":
					//game.phase is "action"
					if ( game.Get<Text>( "phase" ) != "action" )
					{
						return false;
					}

					//check current player's chosenAction, must be finished before they end.  EXCEPTION: player didn't take action because there were no cards (last card exceptions)
					if ( currentPlayer.Get<Text>( "chosenAction" ) == "none" )
					{
						if ( Helpers.CanPoliceCardsBeDrawn( state ) )
						{
							return false;
						}
					}

					return true;

				case "DRAW_EXTRA_CARD":
					//game.phase is "action"
					if ( game.Get<Text>( "phase" ) != "action" )
					{
						return false;
					}

					//check current player's chosenAction, must be "none" still, they haven't picked an action yet 
					if ( currentPlayer.Get<Text>( "chosenAction" ) != "none" )
					{
						return false;
					}

					//don't let the deck be empty
					if ( !Helpers.CanPoliceCardsBeDrawn( state ) )
					{
						return false;
					}

					return true;

				case "MOVEMENT_PHASE_TEST_PREPARE_BUSTPUNKS":
					//game.phase is "movement", aka preparing to move for an action
					if ( game.Get<Text>( "phase" ) != "move" )
					{
						return false;
					}

					if ( tokens.Length != 2 )
					{
						return false;
					}

					int moveBustTestLocID;
					if ( !int.TryParse( tokens[1], out moveBustTestLocID ) )
					{
						return false;
					}

					//Make sure there is a locations row for that hood that has punks there
					var street = currentPlayer.Get<Row>( "street" );
					var streetEntries = (System.Collections.Generic.List<Row>)street.Get<Group<Row>>( "entries" );
					foreach ( var entry in streetEntries )
					{
						// Street entries without a hood number are not hoods and are skipped.
						var hood = entry.Get<Number>( "hood" );
						if ( hood == null )
						{
							continue;
						}
						var hoodID = (int)(float)hood;

						// Only the hood named by tokens[1] is considered among the street's
						// entries.
						if ( hoodID != moveBustTestLocID )
						{
							continue;
						}

						// if the murderer is here, yes go bust
						var gameee = state.state["game"].First();
						var murdererArrestable = (bool)gameee.Get<Bool>( "murdererArrestable" );
						if ( murdererArrestable )
						{
							var mhood = (int)(float)game.Get<Number>( "murdererHood" );
							if ( mhood == hoodID )
							{
								return true;
							}
						}

						//Check to see if there are punks there still
						var gameLocationRow = state.state["gameLocations"].Where( "staticLocation", entry ).First();

						// make sure there are punks there to bust
						var punks = gameLocationRow.Get<Number>( "punks" );
						// Otherwise the hood's game location must still hold at least one punk. A
						// missing count is refused.
						if ( punks != null && (float)punks > 0f )
						{
							return true;
						}
					}
					return false;

				case "PREPARE_BUSTPUNKS":

					//make sure the current player hasn't already chosen an action
					if ( currentPlayer.Get<Text>( "chosenAction" ) != "none" )
					{
						return false;
					}

					//game.phase is "action"
					if ( game.Get<Text>( "phase" ) != "action" )
					{
						return false;
					}

					if ( tokens.Length != 2 )
					{
						return false;
					}

					int locationID;
					if ( !int.TryParse( tokens[1], out locationID ) )
					{
						return false;
					}

					//Make sure there is a locations row for that hood that has punks there
					var curstreet = currentPlayer.Get<Row>( "street" );
					var curstreetEntries = (System.Collections.Generic.List<Row>)curstreet.Get<Group<Row>>( "entries" );
					foreach ( var entry in curstreetEntries )
					{
						var hood = entry.Get<Number>( "hood" );
						if ( hood == null )
						{
							continue;
						}
						var hoodID = (int)(float)hood;

						if ( hoodID != locationID )
						{
							continue;
						}


						// if the murderer is here, yes go bust
						var gameee = state.state["game"].First();
						// An arrestable murderer in the named hood allows the bust even with no
						// punks there.
						var murdererArrestable = (bool)gameee.Get<Bool>( "murdererArrestable" );
						if ( murdererArrestable )
						{
							var mhood = (int)(float)game.Get<Number>( "murdererHood" );
							if ( mhood == hoodID )
							{
								return true;
							}
						}

						//Check to see if there are punks there still
						var gameLocationRow = state.state["gameLocations"].Where( "staticLocation", entry ).First();
						var punks = gameLocationRow.Get<Number>( "punks" );

						// make sure there are punks there to bust
						if ( punks != null && (float)punks > 0f )
						{
							return true;
						}
					}

					return false;

				case "MOVEMENT_PHASE_TEST_PREPARE_EMERGENCY":
					//Check proper selection
					if ( tokens.Length != 2 )
					{
						return false;
					}

					//game.phase is "movement", aka preparing to move for an action
					if ( game.Get<Text>( "phase" ) != "move" )
					{
						return false;
					}

					int moveEmerTestLocID;
					if ( !int.TryParse( tokens[1], out moveEmerTestLocID ) )
					{
						return false;
					}

					// make sure the current player is next to a location where there is an emergency
					if ( _AdjacentToThisEmergency( state, currentPlayer, moveEmerTestLocID ) )
					{
						return true;
					}

					break;

				case "PREPARE_EMERGENCY":

					//Check proper selection
					if ( tokens.Length != 2 )
					{
						return false;
					}

					//Check phase
					if ( game.Get<Text>( "phase" ) != "action" )
					{
						return false;
					}

					//make sure the current player hasn't already chosen an action
					if ( currentPlayer.Get<Text>( "chosenAction" ) != "none" )
					{
						return false;
					}

					int startTestLocID;
					if ( !int.TryParse( tokens[1], out startTestLocID ) )
					{
						return false;
					}

					// make sure the current player is next to a location where there is an emergency
					if ( _AdjacentToThisEmergency( state, currentPlayer, startTestLocID ) )
					{
						return true;
					}

					break;

				case "UPGRADECOP":
					//Check general phase
					if ( game.Get<Text>( "phase" ) != "action" )
					{
						return false;
					}

					//Check proper selection
					if ( currentPlayer.Get<Text>( "chosenAction" ) != "none" &&
						currentPlayer.Get<Text>( "chosenAction" ) != "upgrade" )
					{
						return false;
					}
					if ( tokens.Length != 2 )
					{
						return false;
					}

					var upgradeType = tokens[1];

					//make sure the current player is at the upgrade location, for now it's only hospital
					if ( currentPlayer.Get<Row>( "street" ).Get<Text>( "name" ) != "3n" )
					{
						return false;
					}

					// An upgrade costs a donut, so a player with none is refused.
					if ( currentPlayer.Get<Number>( "donuts" ) == 0 )
					{
						return false;
					}
					// Two upgrade slots exist. A filled second slot blocks any more upgrades.
					if ( currentPlayer.Get<Row>( "upgrade2" ) != null )
					{
						return false;
					}

					var upgrade1test = currentPlayer.Get<Row>( "upgrade1" );
					// The second upgrade must differ in type from the first.
					if ( upgrade1test != null && upgrade1test.Get<Text>( "type" ) == upgradeType )
					{
						return false;
					}

					return true;

				case "CANCEL_BUSTPUNKS":
					//Check general phase
					if ( game.Get<Text>( "phase" ) == "bustpunks" )
					{
						return true;
					}
					return false;

				case "DO_BUSTPUNKS":
					//Check general phase
					if ( game.Get<Text>( "phase" ) == "bustpunks" )
					{
						return true;
					}
					return false;

				case "CANCEL_EMERGENCY":
					//Check general phase
					if ( game.Get<Text>( "phase" ) == "emergency" )
					{
						return true;
					}
					return false;

				case "DO_EMERGENCY":
					//Check general phase
					if ( game.Get<Text>( "phase" ) == "emergency" )
					{
						return true;
					}
					return false;

				case "UNCOMMIT_ASSISTANCE_CARD":

					//Check general phase
					var revBustPhase = (string)game.Get<Text>( "phase" );
					if ( revBustPhase != "bustpunks" && revBustPhase != "emergency" && revBustPhase != "investigate" )
					{
						return false;
					}

					if ( tokens.Length != 3 )
					{
						return false;
					}

					// verify the game has a card committed to bust with
					var committableCards = ( System.Collections.Generic.List<Row> )game.Get<Group<Row>>( "committedCards" );
					if ( committableCards.Count == 0 )
					{
						return false;
					}

					var bustPlayerBelongingTo = tokens[1];
					//validate the identity of the player
					var bustCandidate = state.state["players"].Where( "playerID", bustPlayerBelongingTo ).First();
					if ( bustCandidate == null )
					{
						return false;
					}

					//validate the positiong within their hand
					var bustPlayersHand = ( System.Collections.Generic.List<Row> )bustCandidate.Get<Group<Row>>( "hand" );
					int cardPosition;
					if ( !int.TryParse( tokens[2], out cardPosition ) )
					{
						return false;
					}
					// The card position must fall inside the named player's hand.
					if ( cardPosition >= bustPlayersHand.Count )
					{
						return false;
					}

					// validate the card identity
					var cardToUncommit = bustPlayersHand[cardPosition];
					// The card at that position must be among the committed cards.
					if ( committableCards.Contains( cardToUncommit ) )
					{
						return true;
					}

					break;

				case "REQUEST_ASSISTANCE_CARD":

					// An active gang of type "noPoliceCard" blocks committing assistance cards.
					if ( state.state["activeGangs"].Where( "type", "noPoliceCard" ).First() != null )
					{
						return false;
					}

					//Check general phase
					var reqBustPhase = (string)game.Get<Text>( "phase" );
					var iconType = "";
					// The phase decides which icon the committed card must carry: arrest for
					// busts, emergency for emergencies and clue for investigations.
					if ( reqBustPhase == "bustpunks" )
					{
						iconType = "arrest";
					}
					else if ( reqBustPhase == "emergency" )
					{
						iconType = "emergency";
					}
					else if ( reqBustPhase == "investigate" )
					{
						iconType = "clue";
					}
					else
					{
						return false;
					}

					if ( tokens.Length != 3 )
					{
						return false;
					}

					var bustPlayerBelongingTo2 = tokens[1];
					//validate the identity of the player
					var bustCandidate2 = state.state["players"].Where( "playerID", bustPlayerBelongingTo2 ).First();
					if ( bustCandidate2 == null )
					{
						return false;
					}

					// The current player cannot commit assistance from their own hand through this
					// command.
					if ( state.state["game"].First().Get<Row>( "currentPlayer" ) == bustCandidate2 )
					{
						return false;
					}

					//validate the positiong within their hand
					var bustPlayersHand2 = ( System.Collections.Generic.List<Row> )bustCandidate2.Get<Group<Row>>( "hand" );
					int cardPosition2;
					if ( !int.TryParse( tokens[2], out cardPosition2 ) )
					{
						return false;
					}
					if ( cardPosition2 >= bustPlayersHand2.Count )
					{
						return false;
					}

					// validate the card identity and type
					var cardToCommit = bustPlayersHand2[cardPosition2];
					if ( cardToCommit == null )
					{
						return false;
					}

					if ( cardToCommit.Get<Text>( "icon" ) != iconType )
					{
						return false;
					}

					// make sure the card isn't already committed
					var committablecards = ( System.Collections.Generic.List<Row> )state.state["game"].First().Get<Group<Row>>( "committedCards" );
					// A card already committed cannot be committed again.
					if ( committablecards.Contains( cardToCommit ) )
					{
						return false;
					}

					//return true since no problems were found
					return true;

				case "UNCHOOSE_POLICE":
					//Check game phase
					if ( game.Get<Text>( "phase" ) != "choosePolice" )
					{
						return false;
					}

					if ( tokens.Length != 2 )
					{
						return false;
					}

					var targetCharacterP = tokens[1];

					// make sure this is a valid player
					var foundPlayerP = state.state["players"].Where( "playerID", targetCharacterP ).First();
					if ( foundPlayerP == null )
					{
						return false;
					}

					// make sure this player has a character chosen
					var candidateRowP = foundPlayerP.Get<Row>( "police" );
					if ( candidateRowP == null )
					{
						return false;
					}

					//if we made it this far success
					return true;

				case "CHOOSE_POLICE":
					//Check game phase
					if ( game.Get<Text>( "phase" ) != "choosePolice" )
					{
						return false;
					}

					if ( tokens.Length != 3 )
					{
						return false;
					}

					// prevent joe from being chosen so he's always the last player
					if ( tokens[2] == "Joe Kinney" )
					{
						return false;
					}

					var characterName = tokens[2];
					var targetCharacter = tokens[1];

					// make sure the target player and target character exist
					var foundPlayer = state.state["players"].Where( "playerID", targetCharacter ).First();
					// Characters are matched against static data by id, and taken characters are
					// compared by name.
					var foundCharacter = state.staticData.data["characterCards"].Where( "id", characterName ).First();
					if ( foundPlayer == null || foundCharacter == null )
					{
						return false;
					}

					// make sure this player doesn't already have a character
					if ( foundPlayer.Get<Row>( "police" ) != null )
					{
						return false;
					}

					// make sure no other player has this character
					var players = state.state["players"].Get();
					var playersWhoHaveChosenCharacters = new System.Collections.Generic.List<Row>();
					foreach ( var onePlayer in players )
					{
						if ( onePlayer.Get<Row>( "police" ) != null )
						{
							playersWhoHaveChosenCharacters.Add( onePlayer );
						}
					}

					string targetName = (string)foundCharacter.Get<Text>( "name" );
					// A character already held by any player is refused.
					foreach ( var chosenPlayer in playersWhoHaveChosenCharacters )
					{
						if ( chosenPlayer.Get<Row>( "police" ).Get<Text>( "name" ) == targetName )
						{
							return false;
						}
					}

					// if we didn't fail any requirements, return success
					return true;

				case "CONNECTED":
					if ( tokens.Length != 2 )
					{
						return false;
					}
					//player has "investigate" action
					if ( game.Get<Text>( "phase" ) != "action" )
					{
						return false;
					}
					//they have enough federal agents (some levels have not enough) 
					if ( (float)game.Get<Number>( "federalAgents" ) < 1f )
					{
						return false;
					}

					//player has "connected" skill (most levels do not)
					var skillsCON = (System.Collections.Generic.List<Text>)currentPlayer.Get<Group<Text>>( "skills" );
					if ( !skillsCON.Contains( (Text)"connected" ) )
					{
						return false;
					}

					int remFed;
					if ( !int.TryParse( tokens[1], out remFed ) )
					{
						return false;
					}

					return true;

				case "COMMIT_SWAT_TEAM":
					if ( game.Get<Text>( "phase" ) != "emergency" )
					{
						return false;
					}

					if ( (bool)game.Get<Bool>( "swatCommitted" ) )
					{
						return false;
					}

					var currentPlayerSkills = (System.Collections.Generic.List<Text>)currentPlayer.Get<Group<Text>>( "skills" );
					if ( !currentPlayerSkills.Contains( (Text)"SWAT" ) )
					{
						return false;
					}

					// SWAT can be committed only while the count is above zero and it is not
					// already committed.
					if ( (float)game.Get<Number>( "SWAT" ) > 0.0f )
					{
						return true;
					}
					return false;

				case "UNCOMMIT_SWAT_TEAM":
					if ( game.Get<Text>( "phase" ) != "emergency" )
					{
						return false;
					}

					if ( (bool)game.Get<Bool>( "swatCommitted" ) )
					{
						return true;
					}

					return false;

				case "CHOICE_RUGGED_AVOIDHOSPITAL":
					if ( game.Get<Text>( "phase" ) != "rugged_choice" )
					{
						return false;
					}

					return true;

				case "CHOICE_RUGGED_GOTOHOSPITAL":
					if ( game.Get<Text>( "phase" ) != "rugged_choice" )
					{
						return false;
					}

					return true;

				case "CHOICE_COMMITTED_CANCELEVENT":
					if ( game.Get<Text>( "phase" ) != "committed_choice" )
					{
						return false;
					}

					return true;

				case "CHOICE_COMMITTED_ALLOWEVENT":
					if ( game.Get<Text>( "phase" ) != "committed_choice" )
					{
						return false;
					}

					return true;

				case "CHOICE_RESOURCEFUL_PUNKS":
					if ( game.Get<Text>( "phase" ) != "resourceful_choice" )
					{
						return false;
					}

					return true;

				case "CHOICE_RESOURCEFUL_EVENT":
					if ( game.Get<Text>( "phase" ) != "resourceful_choice" )
					{
						return false;
					}

					return true;

				case "CHOICE_THOROUGH_SHUFFLE":
					if ( game.Get<Text>( "phase" ) != "thorough_choice" )
					{
						return false;
					}

					return true;

				case "CHOICE_THOROUGH_DONTSHUFFLE":
					if ( game.Get<Text>( "phase" ) != "thorough_choice" )
					{
						return false;
					}

					return true;

				case "CHOICE_CITYKNOWLEDGE_NOREROLL":
					if ( game.Get<Text>( "phase" ) != "cityknowledge_choice" )
					{
						return false;
					}

					return true;

				case "CHOICE_CITYKNOWLEDGE_REROLL":
					if ( tokens.Length != 2 )
					{
						return false;
					}

					if ( game.Get<Text>( "phase" ) != "cityknowledge_choice" )
					{
						return false;
					}

					int reroll;
					if ( !int.TryParse( tokens[1], out reroll ) )
					{
						return false;
					}

					//can only reroll a hood where a new punk was placed this turn
					var recentPunkPlacements = (System.Collections.Generic.List<Number>)state.state["game"].First().Get<Group<Number>>( "recentPunkPlacement" );
					// Only a hood listed in this turn's recent punk placements can be rerolled.
					if ( recentPunkPlacements.Contains( (Number)reroll ) )
					{
						return true;
					}
					return false;

				case "TRANSFER":
					//same rules as allocate resource, mostly
					if ( tokens.Length != 2 )
					{
						return false;
					}

					//Check general phase
					if ( game.Get<Text>( "phase" ) != "move" )
					{
						return false;
					}

					//player has "move" action and "move" is the toStreet
					var transferSkill = (System.Collections.Generic.List<Text>)currentPlayer.Get<Group<Text>>( "skills" );
					if ( !transferSkill.Contains( (Text)"transfer" ) )
					{
						return false;
					}

					var currentPlayerHand = (System.Collections.Generic.List<Row>)currentPlayer.Get<Group<Row>>( "hand" );
					var currentPlayerHandCount = currentPlayerHand.Count;
					// tokens[1] is the specificGoal
					if ( tokens[1] == "DONUT+POLICE" )
					{
						// "DONUT+POLICE" needs at least one donut and one card.
						if ( (float)currentPlayer.Get<Number>( "donuts" ) > 0.0f &&
							currentPlayerHandCount > 0 )
						{
							return true;
						}
						return false;
					}
					else if ( tokens[1] == "4POLICE" )
					{
						// "4POLICE" needs at least four cards in hand.
						if ( currentPlayerHandCount > 3 )
						{
							return true;
						}
						return false;
					}

					break;

				case "BEGIN_GAME":
					//make sure board phase is "choosePolice"
					if ( game.Get<Text>( "phase" ) != "choosePolice" )
					{
						return false;
					}

					if ( tokens.Length != 1 )
					{
						return false;
					}

					// make sure each player has chosen a character, otherwise they can't start the game
					var currentPlayers = state.state["players"].Get();
					// Every player needs a character before the game can begin.
					foreach ( var onePlayer in currentPlayers )
					{
						if ( onePlayer.Get<Row>( "police" ) == null )
						{
							return false;
						}
					}

					return true;

				case "DISCARD_FROM_HAND":
					//check that the hand is correct
					if ( tokens.Length != 2 )
					{
						return false;
					}
					if ( game.Get<Text>( "phase" ) != "discardExcess" &&
						game.Get<Text>( "phase" ) != "discardInjury" &&
						game.Get<Text>( "phase" ) != "discardRugged" &&
						game.Get<Text>( "phase" ) != "discardTransfer" &&
						game.Get<Text>( "phase" ) != "organized_choice" )
					{
						return false;
					}
					int toDiscard;
					if ( !int.TryParse( tokens[1], out toDiscard ) )
					{
						return false;
					}

					// tokens[1] is a police card index. The card must be in the hand of the player
					// named as discardPlayer, who need not be the current player.
					var discardCard = state.staticData.data["policeCards"].Where( "index", toDiscard ).First();

					// make sure the player has the card being discarded
					var discardPlayerHand = (System.Collections.Generic.List<Row>)state.state["game"].First().Get<Row>( "discardPlayer" ).Get<Group<Row>>( "hand" );
					if ( discardPlayerHand.Contains( discardCard ) )
					{
						return true;
					}

					break;

				case "CHOOSE_REWARD_A":
					if ( game.Get<Text>( "phase" ) == "chooseReward" )
					{
						return true;
					}

					break;

				case "CHOOSE_REWARD_B":
					if ( game.Get<Text>( "phase" ) == "chooseReward" )
					{
						return true;
					}

					break;

				case "BURY_EVENT":
					if ( game.Get<Text>( "phase" ) == "eventLeaveOrBury" )
					{
						return true;
					}

					break;

				case "LEAVE_EVENT":
					if ( game.Get<Text>( "phase" ) == "eventLeaveOrBury" )
					{
						return true;
					}

					break;

				case "CHOICE_INTUITION_LEAVE":
					if ( game.Get<Text>( "phase" ) == "intuition_choice" )
					{
						return true;
					}

					break;

				case "CHOICE_INTUITION_BURY":
					if ( game.Get<Text>( "phase" ) == "intuition_choice" )
					{
						return true;
					}

					break;

				case "CHOICE_INSIGHTFUL_BURYB":
					if ( game.Get<Text>( "phase" ) == "insightful_choice" )
					{
						return true;
					}
					break;

				case "CHOICE_INSIGHTFUL_BURYA":
					if ( game.Get<Text>( "phase" ) == "insightful_choice" )
					{
						return true;
					}
					break;

				case "CANCEL_INVESTIGATE":
					//Check general phase
					if ( game.Get<Text>( "phase" ) == "investigate" )
					{
						return true;
					}
					return false;

				case "DO_INVESTIGATE":
					//Check general phase
					if ( game.Get<Text>( "phase" ) == "investigate" )
					{
						return true;
					}
					return false;

				case "CHOOSE_PEEK_DECK":
					if ( tokens.Length != 2 )
					{
						return false;
					}

					if ( game.Get<Text>( "phase" ) != "chooseInvestigationDeck" )
					{
						return false;
					}

					if ( tokens[1] == "weapon" || tokens[1] == "witness" || tokens[1] == "crimescene" || tokens[1] == "morgue" )
					{
						// make sure the deck still has cards
						if ( game.Get<Number>( "clue_" + tokens[1] + "DeckSize" ) == 0 )
						{
							return false;
						}
						return true;
					}

					break;

				case "CANCEL_PEEK_DECK":
					if ( tokens.Length != 1 )
					{
						return false;
					}

					if ( game.Get<Text>( "phase" ) != "chooseInvestigationDeck" )
					{
						return false;
					}

					return true;

				case "RESHUFFLE_PERSPECTIVE_DECK_YES":
					if ( game.Get<Text>( "phase" ) != "reshufflePerspectiveDeckYesNo" )
					{
						return false;
					}
					return true;

				case "RESHUFFLE_PERSPECTIVE_DECK_NO":
					if ( game.Get<Text>( "phase" ) != "reshufflePerspectiveDeckYesNo" )
					{
						return false;
					}
					return true;

				case "CHOOSE_PERSPECTIVE_DECK":
					if ( tokens.Length != 2 )
					{
						return false;
					}

					if ( game.Get<Text>( "phase" ) != "choosePerspectiveDeck" )
					{
						return false;
					}

					if ( tokens[1] == "weapon" || tokens[1] == "witness" || tokens[1] == "crimescene" || tokens[1] == "morgue" )
					{
						// make sure the deck still has cards
						if ( game.Get<Number>( "clue_" + tokens[1] + "DeckSize" ) == 0 )
						{
							return false;
						}
						return true;
					}

					break;

				case "CANCEL_PERSPECTIVE_DECK":
					if ( tokens.Length != 1 )
					{
						return false;
					}

					if ( game.Get<Text>( "phase" ) != "choosePerspectiveDeck" )
					{
						return false;
					}

					return true;

				case "MOVEMENT_PHASE_TEST_PREPARE_INVESTIGATE":

					//Check proper selection
					if ( tokens.Length != 2 )
					{
						return false;
					}

					if ( game.Get<Text>( "phase" ) != "move" )
					{
						return false;
					}

					// determine if any gangs affect investigations
					if ( state.state["activeGangs"].Where( "type", "noInvestigate" ).First() != null )
					{
						return false;
					}

					Row investigateLocation;
					switch ( tokens[1] )
					{
						case "weapon":
							investigateLocation = game.Get<Row>( "clue_weaponLocation" );
							break;
						case "morgue":
							investigateLocation = game.Get<Row>( "clue_morgueLocation" );
							break;
						case "witness":
							investigateLocation = game.Get<Row>( "clue_witnessLocation" );
							break;
						case "crimescene":
							investigateLocation = game.Get<Row>( "clue_crimesceneLocation" );
							break;
						default:
							return false;
					}

					// make sure the player is at the clue location
					var invMoveStreets = (System.Collections.Generic.List<Row>)currentPlayer.Get<Row>( "street" ).Get<Group<Row>>( "entries" );
					// The clue location must be one of the entries on the player's current street.
					if ( !invMoveStreets.Contains( investigateLocation ) )
					{
						return false;
					}

					// make sure there are cards left in the deck
					if ( game.Get<Number>( "clue_" + tokens[1] + "DeckSize" ) == 0 )
					{
						return false;
					}

					// make sure there are no emergencies at the clue location
					var emergenciesList = state.state["currentEmergencies"].Get();
					foreach ( var emer in emergenciesList )
					{
						// An emergency at the clue location blocks the investigation.
						if ( emer.Get<Row>( "location" ) == investigateLocation )
						{
							return false;
						}
					}

					// if we make it this far, you are allowed to investigate this location
					return true;

				case "PREPARE_INVESTIGATE":

					//Check proper selection
					if ( tokens.Length != 2 )
					{
						return false;
					}

					//Check general phase
					if ( game.Get<Text>( "phase" ) != "action" )
					{
						return false;
					}

					//make sure the current player hasn't already chosen an action
					if ( currentPlayer.Get<Text>( "chosenAction" ) != "none" )
					{
						return false;
					}

					// determine if any gangs affect investigations
					if ( state.state["activeGangs"].Where( "type", "noInvestigate" ).First() != null )
					{
						return false;
					}

					Row investigateLocation2;
					switch ( tokens[1] )
					{
						case "weapon":
							investigateLocation2 = game.Get<Row>( "clue_weaponLocation" );
							break;
						case "morgue":
							investigateLocation2 = game.Get<Row>( "clue_morgueLocation" );
							break;
						case "witness":
							investigateLocation2 = game.Get<Row>( "clue_witnessLocation" );
							break;
						case "crimescene":
							investigateLocation2 = game.Get<Row>( "clue_crimesceneLocation" );
							break;
						default:
							return false;
					}

					// make sure the player is at the clue location
					var investigateLocations = (System.Collections.Generic.List<Row>)currentPlayer.Get<Row>( "street" ).Get<Group<Row>>( "entries" );
					// The clue location must be one of the entries on the player's current street.
					if ( !investigateLocations.Contains( investigateLocation2 ) )
					{
						return false;
					}

					// make sure there are cards left in the deck
					if ( game.Get<Number>( "clue_" + tokens[1] + "DeckSize" ) == 0 )
					{
						return false;
					}

					// make sure there are no emergencies at the clue location
					var emergenciesList2 = state.state["currentEmergencies"].Get();
					foreach ( var emer in emergenciesList2 )
					{
						// An emergency at the clue location blocks the investigation.
						if ( emer.Get<Row>( "location" ) == investigateLocation2 )
						{
							return false;
						}
					}

					// if we make it this far, you are allowed to investigate this location
					return true;

				case "AIR_SUPPORT_EMERGENCY":
					if ( tokens.Length != 2 )
					{
						return false;
					}
					//Check phase
					if ( game.Get<Text>( "phase" ) != "emergencyAirSupport" )
					{
						return false;
					}
					//validate card
					int airEmerPosition;
					if ( !int.TryParse( tokens[1], out airEmerPosition ) )
					{
						return false;
					}
					// tokens[1] is a police card index looked up in static data. An unknown index
					// yields null and is refused.
					var emerCardAir = state.staticData.data["policeCards"].Where( "index", airEmerPosition ).First();
					if ( emerCardAir == null )
					{
						return false;
					}
					//validate that it's air support
					if ( emerCardAir.Get<Text>( "type" ) != "airsupport" )
					{
						return false;
					}
					//validate exists in a hand
					var airEmerPlayers = state.state["players"].Get();
					var foundair = false;
					foreach ( var onePlayer in airEmerPlayers )
					{
						// The air support card only has to be in some player's starting hand, not
						// only the current player's.
						var playerhand = ( System.Collections.Generic.List<Row> )onePlayer.Get<Group<Row>>( "startingHand" );
						if ( playerhand.Contains( emerCardAir ) )
						{
							foundair = true;
							break;
						}
					}

					if ( !foundair )
					{
						return false;
					}

					return true;

				case "AIR_SUPPORT_DONT_STOP_EXPLOSION":
					//Check phase
					if ( game.Get<Text>( "phase" ) != "preventGasExplosionWithAirSupport" )
					{
						return false;
					}
					return true;

				case "AIR_SUPPORT_STOP_EXPLOSION":
					if ( tokens.Length != 2 )
					{
						return false;
					}
					//Check phase
					if ( game.Get<Text>( "phase" ) != "preventGasExplosionWithAirSupport" )
					{
						return false;
					}
					//validate card
					int preStopCard;
					if ( !int.TryParse( tokens[1], out preStopCard ) )
					{
						return false;
					}
					var preStopAirCard = state.staticData.data["policeCards"].Where( "index", preStopCard ).First();
					if ( preStopAirCard == null )
					{
						return false;
					}
					//validate that it's air support
					if ( preStopAirCard.Get<Text>( "type" ) != "airsupport" )
					{
						return false;
					}
					//validate exists in a hand
					var preStopPlayers = state.state["players"].Get();
					var preStopFoundair = false;
					foreach ( var onePlayer in preStopPlayers )
					{
						// Any player's starting hand may supply the air support card.
						var playerhand = ( System.Collections.Generic.List<Row> )onePlayer.Get<Group<Row>>( "startingHand" );
						if ( playerhand.Contains( preStopAirCard ) )
						{
							preStopFoundair = true;
							break;
						}
					}

					if ( !preStopFoundair )
					{
						return false;
					}

					return true;

				case "DONT_AIR_SUPPORT_EMERGENCY":
					//Check phase
					if ( game.Get<Text>( "phase" ) != "emergencyAirSupport" )
					{
						return false;
					}
					return true;

				case "DONT_AIR_SUPPORT_PUNK_PLACEMENT_REROLL":
					//Check phase
					if ( game.Get<Text>( "phase" ) != "placePunksAirSupport" )
					{
						return false;
					}
					return true;

				case "DO_AIR_SUPPORT_PUNK_PLACEMENT_REROLL":
					if ( tokens.Length != 3 )
					{
						return false;
					}
					//Check phase
					if ( game.Get<Text>( "phase" ) != "placePunksAirSupport" )
					{
						return false;
					}
					//validate the positiong within the rerolls preformed
					int realPunkCount;
					// tokens[2] lists which of the recent placement rolls to reroll. realPunkCount
					// is the highest roll position it names. For example, "23" and "31" both need
					// at least 3 recorded placements, and "12" needs 2.
					switch ( tokens[2] )
					{
						case "1":
							realPunkCount = 1;
							break;
						case "2":
							realPunkCount = 2;
							break;
						case "3":
							realPunkCount = 3;
							break;
						case "12":
							realPunkCount = 2;
							break;
						case "23":
							realPunkCount = 3;
							break;
						case "31":
							realPunkCount = 3;
							break;
						case "123":
							realPunkCount = 3;
							break;
						default:
							return false;
					}
					var preRerollRollCount = (System.Collections.Generic.List<Number>)state.state["game"].First().Get<Group<Number>>( "recentPunkPlacement" );
					// The named rolls must exist among this turn's recorded punk placements.
					if ( realPunkCount > preRerollRollCount.Count )
					{
						return false;
					}

					//validate exists in a hand
					int preRerollCard;
					if ( !int.TryParse( tokens[1], out preRerollCard ) )
					{
						return false;
					}
					var preRerollAirCard = state.staticData.data["policeCards"].Where( "index", preRerollCard ).First();
					if ( preRerollAirCard == null )
					{
						return false;
					}

					//validate that it's air support
					if ( preRerollAirCard.Get<Text>( "type" ) != "airsupport" )
					{
						return false;
					}

					var preRerollPlayers = state.state["players"].Get();
					var preRerollFoundair = false;
					foreach ( var onePlayer in preRerollPlayers )
					{
						// Any player's starting hand may supply the air support card.
						var playerhand = ( System.Collections.Generic.List<Row> )onePlayer.Get<Group<Row>>( "startingHand" );
						if ( playerhand.Contains( preRerollAirCard ) )
						{
							preRerollFoundair = true;
							break;
						}
					}

					if ( !preRerollFoundair )
					{
						return false;
					}

					return true;

				case "AIR_SUPPORT_BUST_PUNKS":
					if ( tokens.Length != 2 )
					{
						return false;
					}
					//Check phase
					if ( game.Get<Text>( "phase" ) != "punksAirSupport" )
					{
						return false;
					}
					//validate card
					int airCard;
					if ( !int.TryParse( tokens[1], out airCard ) )
					{
						return false;
					}
					var bustCard = state.staticData.data["policeCards"].Where( "index", airCard ).First();
					if ( bustCard == null )
					{
						return false;
					}
					//validate that it's air support
					if ( bustCard.Get<Text>( "type" ) != "airsupport" )
					{
						return false;
					}
					//validate exists in a hand
					var bustAirPlayers = state.state["players"].Get();
					var bustfoundair = false;
					foreach ( var onePlayer in bustAirPlayers )
					{
						// Any player's starting hand may supply the air support card.
						var playerhand = ( System.Collections.Generic.List<Row> )onePlayer.Get<Group<Row>>( "startingHand" );
						if ( playerhand.Contains( bustCard ) )
						{
							bustfoundair = true;
							break;
						}
					}

					if ( !bustfoundair )
					{
						return false;
					}

					return true;

				case "DONT_AIR_SUPPORT_BUST_PUNKS":
					//Check phase
					if ( game.Get<Text>( "phase" ) != "punksAirSupport" )
					{
						return false;
					}
					return true;

				case "UNCOMMIT_OFFICER_TO_BUST":
					if ( tokens.Length != 2 )
					{
						return false;
					}
					int unofficerID;
					if ( int.TryParse( tokens[1], out unofficerID ) )
					{
						var officer = state.state["officers"].Where( "index", unofficerID ).First();
						var committedOfficers = ( System.Collections.Generic.List<Row> )game.Get<Group<Row>>( "committedOfficers" );
						if ( committedOfficers.Contains( officer ) )
						{
							return true;
						}
					}

					return false;

				case "COMMIT_OFFICER_TO_BUST":
					if ( tokens.Length != 2 )
					{
						return false;
					}
					int officerID;
					if ( int.TryParse( tokens[1], out officerID ) )
					{
						var officer = state.state["officers"].Where( "index", officerID ).First();
						var committedOfficers = ( System.Collections.Generic.List<Row> )game.Get<Group<Row>>( "committedOfficers" );
						// An officer already committed cannot be committed twice.
						if ( committedOfficers.Contains( officer ) )
						{
							return false;
						}

						if ( (string)officer.Get<Text>( "status" ) != "alive" )
						{
							return false;
						}
						Row location;

						// A non-empty targetSpecial switches the bust target from a hood to the
						// special event's location. An unknown special value leaves location null
						// and is refused.
						if ( game.Get<Text>( "targetSpecial" ) != null && game.Get<Text>( "targetSpecial" ) != "" )
						{
							//special officer match, find the right special location
							switch ( (string)game.Get<Text>( "targetSpecial" ) )
							{
								case "AMOK":
									location = state.staticData.data["locations"].Where( "name", "Police Station" ).First();
									break;
								case "RIOT":
									location = state.staticData.data["streets"].Where( "name", "stickel" ).First();
									break;
								case "JAILBREAK":
									location = game.Get<Row>( "specialJailbreakLocation" );
									break;
								default:
									location = null;
									break;
							}
						}
						else
						{
							// regular hood punk officer match
							var targetPunks = (int)(float)game.Get<Number>( "targetPunks" );
							// The hood location is looked up by name built from the target number.
							// For example, targetPunks 4 looks up "4 Hood".
							location = state.staticData.data["locations"].Where( "name", targetPunks + " Hood" ).First();
						}

						if ( location == null )
						{
							return false;
						}

						// The officer must already stand at the bust target. The comparison is by
						// row identity.
						if ( officer.Get<Row>( "location" ) != location )
						{
							return false;
						}

						return true;
					}

					return false;

				case "UNCOMMIT_FAST_RESPONSE":
					if ( tokens.Length != 2 )
					{
						return false;
					}
					int unFastIndex;
					if ( int.TryParse( tokens[1], out unFastIndex ) )
					{
						var card = state.staticData.data["policeCards"].Where( "index", unFastIndex ).First();
						var storedFast = ( System.Collections.Generic.List<Row> )game.Get<Group<Row>>( "committedFastResponseCards" );
						if ( storedFast.Contains( card ) )
						{
							return true;
						}
					}

					return false;

				case "UNCOMMIT_REDIRECT_TRAFFIC":
					if ( tokens.Length != 2 )
					{
						return false;
					}
					int unRedirectIndex;
					if ( int.TryParse( tokens[1], out unRedirectIndex ) )
					{
						var card = state.staticData.data["policeCards"].Where( "index", unRedirectIndex ).First();
						// A missing redirect traffic group is treated as an empty list, so nothing
						// counts as committed.
						var storedRedirect = game.Get<Group>( "committedRedirectTrafficCards" ) != null ? ( System.Collections.Generic.List<Row> )game.Get<Group<Row>>( "committedRedirectTrafficCards" ) : new System.Collections.Generic.List<Row>();
						if ( storedRedirect.Contains( card ) )
						{
							return true;
						}
					}

					return false;

				case "COMMIT_FAST_RESPONSE":
					if ( tokens.Length != 2 )
					{
						return false;
					}

					if ( game.Get<Text>( "phase" ) != "move" )
					{
						return false;
					}

					//test that we haven't already committed a card (only 1 per turn)
					//storedFast has to be locally as a List, because it's just the ref'd List not a Blackboard.Group
					var storedFast2 = ( System.Collections.Generic.List<Row> )game.Get<Group<Row>>( "committedFastResponseCards" );
					// Only one fast response card may be committed per turn, so any existing entry
					// blocks another.
					if ( storedFast2.Count > 0 )
					{
						return false;
					}

					//test that there aren't gangs that deactivate this card
					if ( state.state["activeGangs"].Where( "type", "noPoliceCard" ).First() != null )
					{
						return false;
					}

					//test that player has a sensible card out
					int toFastCard;
					if ( int.TryParse( tokens[1], out toFastCard ) )
					{
						//look it up in starting hand
						var currentHand = (System.Collections.Generic.List<Row>)game.Get<Row>( "currentPlayer" ).Get<Group<Row>>( "startingHand" );
						foreach ( var toFastCardR in currentHand )
						{
							// The index must match a card in the current player's own starting
							// hand. An index with no match falls through to refusal.
							if ( (int)(float)toFastCardR.Get<Number>( "index" ) == toFastCard )
							{
								//index of card is right
								if ( toFastCardR.Get<Text>( "type" ) != "fastresponse" )
								{
									//card is not the right type
									return false;
								}
								if ( storedFast2.Contains( toFastCardR ) )
								{
									return false;
								}
								else
								{
									return true;
								}
							}
						}
					}
					return false;

				case "ALLOCATE_DONUT":
					if ( tokens.Length != 2 )
					{
						return false;
					}

					//Check general phase
					if ( game.Get<Text>( "phase" ) != "donutRun" )
					{
						return false;
					}

					//test that the target exists
					var donutTarget = state.state["players"].Where( "playerID", tokens[1] ).First();
					if ( donutTarget == null )
					{
						return false;
					}

					//test that the target is not the current player
					if ( donutTarget == currentPlayer )
					{
						return false;
					}

					return true;

				case "ALLOCATE_RESOURCE":
					if ( tokens.Length != 3 )
					{
						return false;
					}

					//Check general phase
					if ( game.Get<Text>( "phase" ) != "allocateResources" )
					{
						return false;
					}

					//test that the card exists
					int cardIndex;
					if ( !int.TryParse( tokens[1], out cardIndex ) )
					{
						return false;
					}
					var cardRow = state.staticData.data["policeCards"].Where( "index", cardIndex ).First();
					if ( cardRow == null )
					{
						return false;
					}

					//test that there are cards to allocate
					var allocResourceCards = (System.Collections.Generic.List<Row>)game.Get<Group<Row>>( "allocateResources" );
					// A missing allocation group is refused.
					if ( allocResourceCards == null )
					{
						return false;
					}

					//test that the target exists
					var resTarget = state.state["players"].Where( "playerID", tokens[2] ).First();
					if ( resTarget == null )
					{
						return false;
					}

					//test that the target did not already allocate a resource to the given player (1 to self, 1 to other)
					// to self
					if ( resTarget == currentPlayer )
					{
						// A player may give one resource to themself and one to another player.
						// Each flag blocks only its own direction.
						if ( (bool)game.Get<Bool>( "allocateResources_givenToSelf" ) )
						{
							return false;
						}
						else
						{
							return true;
						}
					}
					else
					{
						// to others
						if ( (bool)game.Get<Bool>( "allocateResources_givenToOther" ) )
						{
							return false;
						}
						else
						{
							return true;
						}
					}

				case "CRIME_WAVE_CHOOSE_HOOD":
					if ( tokens.Length != 2 )
					{
						return false;
					}

					//Check general phase
					if ( game.Get<Text>( "phase" ) != "crimeWave" )
					{
						return false;
					}

					//make sure the hood is legit
					int hoodToken;
					if ( !int.TryParse( tokens[1], out hoodToken ) )
					{
						return false;
					}

					// Each hood has its own flag named from the hood number. Hood 5 reads
					// "crimeWaveHood_5", and only a true flag allows the choice.
					bool crimeHoodIsValid = (bool)game.Get<Bool>( "crimeWaveHood_" + hoodToken );
					return crimeHoodIsValid;

				case "OFFICER_DOWN":

					if ( tokens.Length != 3 )
					{
						return false;
					}
					
					if ( game.Get<Text>( "phase" ) != "officerDown" )
					{
						return false;
					}

					int officerToken;
					int districtToken;
					if ( !int.TryParse( tokens[1], out officerToken ) || !int.TryParse( tokens[2], out districtToken ) )
					{
						return false;
					}

					// verify that the officer is alive still
					var downOfficer = state.state["officers"].Where( "index", officerToken ).Where("status", "alive").First();
					if ( downOfficer == null )
					{
						return false;
					}

					//make sure the hood is legit
					var downGameLocationRow = Helpers.GetPunksGameLocation( state.state, state.staticData.data, districtToken );
					var downPunks = downGameLocationRow.Get<Number>( "punks" );

					// make sure there are punks there to bust
					if ( downPunks == null )
					{
						return false;
					}

					// Officer down needs at least two punks in the chosen district.
					if ( (float)downPunks < 2 )
					{
						return false;
					}

					return true;

				case "DEDICATED_OFFICER":

					if ( tokens.Length != 2 )
					{
						return false;
					}

					if ( game.Get<Text>( "phase" ) != "dedicatedOfficer" )
					{
						return false;
					}

					int dedToken;		
					if ( !int.TryParse( tokens[1], out dedToken ) )
					{
						return false;
					}

					// verify that the officer is alive still
					var dedicatedOfficer = state.state["officers"].Where( "index", dedToken ).Where( "status", "alive" ).First();
					if ( dedicatedOfficer == null )
					{
						return false;
					}
					
					return true;

				case "DEDICATED_OFFICER_NONE":

					if ( game.Get<Text>( "phase" ) != "dedicatedOfficer" )
					{
						return false;
					}

					return true;

				case "OPTIONAL_TRAINING_CHOOSE_PLAYER":
					
					if ( tokens.Length != 2 )
					{
						return false;
					}

					if ( game.Get<Text>( "phase" ) != "optionalTraining" )
					{
						return false;
					}

					var chooseTrainingPlayer = state.state["players"].Where( "playerID", tokens[1] ).First();
					if ( chooseTrainingPlayer == null )
					{
						return false;
					}
					if ( (bool)chooseTrainingPlayer.Get<Bool>( "chosenForTraining" ) )
					{
						return false;
					}

					return true;

				case "OPTIONAL_TRAINING_UNCHOOSE_PLAYER":

					if ( tokens.Length != 2 )
					{
						return false;
					}

					if ( game.Get<Text>( "phase" ) != "optionalTraining" )
					{
						return false;
					}

					var unchooseTrainingPlayer = state.state["players"].Where( "playerID", tokens[1] ).First();
					if ( unchooseTrainingPlayer == null )
					{
						return false;
					}
					if ( !(bool)unchooseTrainingPlayer.Get<Bool>( "chosenForTraining" ) )
					{
						return false;
					}

					return true;

				case "OPTIONAL_TRAINING_COMPLETE":

					if ( game.Get<Text>( "phase" ) != "optionalTraining" )
					{
						return false;
					}

					return true;

				case "PITH_CHOICE_ADD":
					
					if ( game.Get<Text>( "phase" ) != "problemsInTheHoodChoice" )
					{
						return false;
					}

					return true;

				case "PITH_CHOICE_REMOVE":

					if ( game.Get<Text>( "phase" ) != "problemsInTheHoodChoice" )
					{
						return false;
					}

					return true;

				case "OVERBURDENED_CHOICE_OFFICERS":

					if ( game.Get<Text>( "phase" ) != "overburdenedChoice" )
					{
						return false;
					}

					return true;

				case "OVERBURDENED_CHOICE_PUNKS":

					if ( game.Get<Text>( "phase" ) != "overburdenedChoice" )
					{
						return false;
					}

					return true;

				case "OVERBURDENED_REMOVE_OFFICER":

					if ( tokens.Length != 2 )
					{
						return false;
					}

					int overToken;
					if ( !int.TryParse( tokens[1], out overToken ) )
					{
						return false;
					}

					if ( game.Get<Text>( "phase" ) != "overburdenedRemoveOfficers" )
					{
						return false;
					}
										
					// verify that the officer is alive still
					var removeOfficer = state.state["officers"].Where( "status", "alive" ).Where( "index", overToken ).First();
					if ( removeOfficer == null )
					{
						return false;
					}

					return true;

				case "COMMIT_REDIRECT_TRAFFIC":
					if ( tokens.Length != 2 )
					{
						return false;
					}

					//test that we haven't already committed a card (only 1 per turn)
					//storedFast has to be locally as a List, because it's just the ref'd List not a Blackboard.Group
					var storedRedirect2 = game.Get<Group>( "committedRedirectTrafficCards" ) != null ? ( System.Collections.Generic.List<Row> )game.Get<Group<Row>>( "committedRedirectTrafficCards" ) : new System.Collections.Generic.List<Row>();
					if ( storedRedirect2.Count > 0 )
					{
						return false;
					}

					//test that there aren't gangs that deactivate this card
					if ( state.state["activeGangs"].Where( "type", "noPoliceCard" ).First() != null )
					{
						return false;
					}

					//test that player has a sensible card out
					int toFastCard2;
					if ( int.TryParse( tokens[1], out toFastCard2 ) )
					{
						if ( game.Get<Text>( "phase" ) != "emergency" )
						{
							return false;
						}

						// Redirect traffic needs an emergency whose card type is "traffic", and it
						// cannot be used from an unmarked car.
						if ( game.Get<Row>( "targetEmergency" ).Get<Row>( "card" ).Get<Text>( "type" ) != "traffic" )
						{
							return false;
						}
						if ( (string)state.state["game"].First().Get<Row>( "currentPlayer" ).Get<Text>( "car" ) == "unmarked" )
						{
							// cant use unmarked and put trafff
							return false;
						}

						//look it up in starting hand
						var currentHand = (System.Collections.Generic.List<Row>)game.Get<Row>( "currentPlayer" ).Get<Group<Row>>( "startingHand" );
						foreach ( var toFastCardR in currentHand )
						{
							// The card is found by index in the current player's starting hand. A
							// card of another type is refused.
							if ( (int)(float)toFastCardR.Get<Number>( "index" ) == toFastCard2 )
							{
								//index of card is right
								if ( toFastCardR.Get<Text>( "type" ) != "traffic" )
								{
									//card is not the right type
									return false;
								}
								if ( storedRedirect2.Contains( toFastCardR ) )
								{
									return false;
								}
								else
								{
									return true;
								}
							}
						}
					}

					return false;

				case "CHOOSE_REQUEST_ASSISTANCE_PLAYER":
					if ( tokens.Length != 2 )
					{
						return false;
					}

					//Check general phase
					if ( game.Get<Text>( "phase" ) != "requestAssistance" )
					{
						return false;
					}

					//test that the target exists
					var resAssierTarget = state.state["players"].Where( "playerID", tokens[1] ).First();
					if ( resAssierTarget == null )
					{
						return false;
					}

					//test that the target is not the current player
					if ( resAssierTarget == currentPlayer )
					{
						return false;
					}

					//test that the target is not already selected
					var resAssierAlreadyChoice = (System.Collections.Generic.List<Row>)game.Get<Group<Row>>( "requestAssistancePlayers" );
					// The same player cannot be added twice to the assistance list.
					if ( resAssierAlreadyChoice.Contains( resAssierTarget ) )
					{
						return false;
					}

					//test that the target is a valid choice based on ramaining picks
					bool withinOneBlock = false;
					bool withinTwoBlocks = false;
					// oneBlockOptions holds the streets within 1 block, and twoBlockOptions below
					// holds those within 2 blocks.
					var oneBlockOptions = Helpers.PossibleMoveDestinations( state, (string)currentPlayer.Get<Row>( "street" ).Get<Text>( "name" ), 1 );
					if ( oneBlockOptions.Contains( (string)resAssierTarget.Get<Row>( "street" ).Get<Text>( "name" ) ) )
					{
						withinOneBlock = true;
					}

					var twoBlockOptions = Helpers.PossibleMoveDestinations( state, (string)currentPlayer.Get<Row>( "street" ).Get<Text>( "name" ), 2 );
					if ( twoBlockOptions.Contains( (string)resAssierTarget.Get<Row>( "street" ).Get<Text>( "name" ) ) )
					{
						withinTwoBlocks = true;
					}

					//not within range, cant pick
					if ( !withinOneBlock && !withinTwoBlocks )
					{
						return false;
					}

					//if there are no other current choices, click away!
					if ( resAssierAlreadyChoice.Count == 0 )
					{
						return true;
					}


					//if there is already one person, and they are 2 blocks away anyway click away
					if ( resAssierAlreadyChoice.Count > 1 )
					{
						if ( withinOneBlock )
						{
							return true;
						}
						else
						{
							return false;
						}
					}


					//if we only want one, and we are not within 1 block, no you can't
					if ( !withinOneBlock )
					{
						return false;
					}

					//if there is already one person, only allow them if they are 1 block away
					if ( oneBlockOptions.Contains( (string)resAssierAlreadyChoice[0].Get<Row>( "street" ).Get<Text>( "name" ) ) )
					{
						if ( withinOneBlock )
						{
							return true;
						}
						else
						{
							return false;
						}
					}


					//once done with this all the cases are filled and no matches, so we can break from function
					break;

				case "UNCHOOSE_REQUEST_ASSISTANCE_PLAYER":
					if ( tokens.Length != 2 )
					{
						return false;
					}

					//Check general phase
					if ( game.Get<Text>( "phase" ) != "requestAssistance" )
					{
						return false;
					}

					//test that the target exists
					var resAssierUNTarget = state.state["players"].Where( "playerID", tokens[1] ).First();
					if ( resAssierUNTarget == null )
					{
						return false;
					}

					//test that the target is not the current player
					if ( resAssierUNTarget == currentPlayer )
					{
						return false;
					}

					//test that the target is already selected
					var resAssieUNralreadyChoice = (System.Collections.Generic.List<Row>)game.Get<Group<Row>>( "requestAssistancePlayers" );
					if ( resAssieUNralreadyChoice.Contains( resAssierUNTarget ) )
					{
						return true;
					}

					//return false if we don't match
					return false;

				case "COMPLETE_REQUEST_ASSISTANCE":
					//Check general phase
					if ( game.Get<Text>( "phase" ) != "requestAssistance" )
					{
						return false;
					}

					//test that there is at least 1 current choice
					var resAssiecurrentChoices = (System.Collections.Generic.List<Row>)game.Get<Group<Row>>( "requestAssistancePlayers" );
					if ( resAssiecurrentChoices.Count == 0 )
					{
						return false;
					}

					return true;

				case "CANCEL_REQUEST_ASSISTANCE":
					//Check general phase
					if ( game.Get<Text>( "phase" ) != "requestAssistance" )
					{
						return false;
					}

					return true;

				case "CANCEL_OFFICER_ASSISTANCE":
					//Check general phase
					if ( game.Get<Text>( "phase" ) != "officerAssistance" )
					{
						return false;
					}

					return true;

				case "OFFICER_ASSISTANCE_COMPLETE":
					//check to see that you can end the assistances
					if ( game.Get<Text>( "phase" ) != "officerAssistance" )
					{
						return false;
					}

					var officers = state.state["officers"].Get();
					foreach ( var officer in officers )
					{
						var officerIndex = (int)(float)officer.Get<Number>( "index" );
						// Completion is allowed as soon as any officer has a destination key
						// "officerAssistanceDestination_" + index set, for example
						// "officerAssistanceDestination_2".
						var officerDestination = game.Get<Text>( "officerAssistanceDestination_" + officerIndex );
						if ( officerDestination != null )
						{
							return true;
						}
					}

					return false;

				case "SURVEILLANCE_BURYA":
					if ( game.Get<Text>( "phase" ) != "surveillance_choice" )
					{
						return false;
					}

					return true;

				case "SURVEILLANCE_BURYB":
					if ( game.Get<Text>( "phase" ) != "surveillance_choice" )
					{
						return false;
					}

					return true;

				case "ALLOCATE_OFFICER":
					if ( tokens.Length != 3 )
					{
						return false;
					}

					//test that the card exists	
					int officerIndex2;
					if ( !int.TryParse( tokens[1], out officerIndex2 ) )
					{
						return false;
					}
					// An unknown officer index is refused.
					var officerRow = state.state["officers"].Where( "index", officerIndex2 ).First();
					if ( officerRow == null )
					{
						return false;
					}

					// make sure the officer is not dead
					if ( officerRow.Get<Text>( "status" ) != "alive" )
					{
						return false;
					}

					//make sure the hood or street is legit
					var streetOrHoodToken = tokens[2];
					// tokens[2] may name either a street or a location. Streets are checked first,
					// and only if neither matches is the request refused.
					var hoodOrStr = state.staticData.data["streets"].Where( "name", streetOrHoodToken ).First();
					if ( hoodOrStr == null )
					{
						hoodOrStr = state.staticData.data["locations"].Where( "name", streetOrHoodToken ).First();
					}

					if ( hoodOrStr == null )
					{
						//they both failed, this isn't a real location
						return false;
					}

					return true;

				case "PLAY_POLICE_CARD":
					if ( tokens.Length != 2 )
					{
						return false;
					}

					// Police cards may only be played in these phases. Each card type then applies
					// its own test.
					bool phaseAllowsFour = false;
					switch ( (string)game.Get<Text>( "phase" ) )
					{
						case "action":
						case "move":
						case "bustpunks":
						case "emergency":
						case "investigate":
						case "placePunksAirSupport":
						case "punksAirSupport":
						case "emergencyAirSupport":
						case "preventGasExplosionWithAirSupport":
						case "dedicatedOfficerAirSupport":
							phaseAllowsFour = true;
							break;
						default:
							break;
					}
					if ( !phaseAllowsFour )
					{
						return false;
					}

					// determine if any gangs block police cards
					if ( state.state["activeGangs"].Where( "type", "noPoliceCard" ).First() != null )
					{
						return false;
					}

					int pcardIndex;
					if ( int.TryParse( tokens[1], out pcardIndex ) )
					{
						var cpCards = (System.Collections.Generic.List<Row>)game.Get<Row>( "currentPlayer" ).Get<Group<Row>>( "startingHand" );
						foreach ( var currentCard in cpCards )
						{
							// The card's type decides which play rule applies. Types without a
							// rule here are refused.
							if ( (int)(float)currentCard.Get<Number>( "index" ) == pcardIndex )
							{
								//found the card
								//check all play conditions
								switch ( (string)currentCard.Get<Text>( "type" ) )
								{
									case "allocateResources":
										return _Card_AllocateResources( state );

									case "perspective":
										return _Card_Perspective( state );

									case "donut":
										return _Card_Donut( state );

									case "requestassistance":
										return _Card_RequestAssistance( state );

									case "stakeout":
										return _Card_Stakeout( state );

									case "officerassistance":
										return _Card_OfficerAssistance( state );

									case "surveillance":
										return _Card_Surveillance( state );

									default:
										//also 'fastresponse', 'uppercut', 'reroll'
										return false;
								}
							}
						}

						//return false if we don't find it
					}

					return false;

				case "MOVEMENT_PHASE_TEST_BUST_SPECIAL_RIOT":
					//game.phase is "movement", aka preparing to move for an action
					if ( game.Get<Text>( "phase" ) != "move" )
					{
						return false;
					}

					if ( !Helpers.IsSpecialRiot( state ) )
					{
						return false;
					}

					// special locations are just streets, locations are hoods (streets can't be busted)
					if ( currentPlayer.Get<Row>( "street" ).Get<Text>( "name" ) == "stickel" )
					{
						return true;
					}
					break;
				// end case

				case "BUST_SPECIAL_RIOT":
					//game.phase is "action", aka preparing for an action
					if ( game.Get<Text>( "phase" ) != "action" )
					{
						return false;
					}

					// make sure this player hasn't done this already
					if ( currentPlayer.Get<Text>( "chosenAction" ) != "none" )
					{
						return false;
					}

					if ( !Helpers.IsSpecialRiot( state ) )
					{
						return false;
					}

					// special locations are just streets, locations are hoods (streets can't be busted)
					if ( currentPlayer.Get<Row>( "street" ).Get<Text>( "name" ) == "stickel" )
					{
						return true;
					}

					break;
				// end case

				case "MOVEMENT_PHASE_TEST_BUST_SPECIAL_AMOK":
					//game.phase is "movement", aka preparing to move for an action
					if ( game.Get<Text>( "phase" ) != "move" )
					{
						return false;
					}

					if ( !Helpers.IsSpecialAmok( state ) )
					{
						return false;
					}

					// special locations are just streets, locations are hoods (streets can't be busted)
					if ( currentPlayer.Get<Row>( "street" ).Get<Text>( "name" ) == "3n" )
					{
						return true;
					}
					break;
				// end case

				case "BUST_SPECIAL_AMOK":
					//game.phase is "action", aka preparing for an action
					if ( game.Get<Text>( "phase" ) != "action" )
					{
						return false;
					}

					// make sure this player hasn't done this already
					if ( currentPlayer.Get<Text>( "chosenAction" ) != "none" )
					{
						return false;
					}

					if ( !Helpers.IsSpecialAmok( state ) )
					{
						return false;
					}

					// special locations are just streets, locations are hoods (streets can't be busted)
					if ( currentPlayer.Get<Row>( "street" ).Get<Text>( "name" ) == "3n" )
					{
						return true;
					}

					break;
				// end case

				case "MOVEMENT_PHASE_TEST_BUST_SPECIAL_JAILBREAK":
					//game.phase is "movement", aka preparing to move for an action
					if ( game.Get<Text>( "phase" ) != "move" )
					{
						return false;
					}

					if ( !Helpers.IsSpecialJailbreak( state ) )
					{
						return false;
					}

					// special locations are just streets, locations are hoods (streets can't be busted)
					if ( currentPlayer.Get<Row>( "street" ) == game.Get<Row>( "specialJailbreakLocation" ) )
					{
						return true;
					}
					break;
				// end case

				case "BUST_SPECIAL_JAILBREAK":
					//game.phase is "action", aka preparing for an action
					if ( game.Get<Text>( "phase" ) != "action" )
					{
						return false;
					}

					// make sure this player hasn't done this already
					if ( currentPlayer.Get<Text>( "chosenAction" ) != "none" )
					{
						return false;
					}


					if ( !Helpers.IsSpecialJailbreak( state ) )
					{
						return false;
					}

					// special locations are just streets, locations are hoods (streets can't be busted)
					if ( currentPlayer.Get<Row>( "street" ) == game.Get<Row>( "specialJailbreakLocation" ) )
					{
						return true;
					}
					break;
				// end case

				case "MOVEMENT_PHASE_TEST_PREPARE_HANDLE_CAR_THEFT":
					//game.phase is "movement", aka preparing to move for an action
					if ( game.Get<Text>( "phase" ) != "move" )
					{
						return false;
					}

					if ( !Helpers.IsSpecialCarTheft( state ) )
					{
						return false;
					}

					var theftStreet = game.Get<Row>( "specialCarTheftLocation" );
					// The support vehicle counts as a presence on the theft street. One player
					// plus the vehicle therefore meets the minimum of 2.
					var theftStreetList = state.state["players"].Where( "street", theftStreet ).Get();
					int playerCountHere = theftStreetList.Count;

					if ( game.Get<Row>( "supportVehicle" ) == theftStreet )
					{
						playerCountHere += 1;
					}
					if ( playerCountHere < 2 )
					{
						return false;
					}

					// player has to have a card, since 0 is a valid return and will skip the form player selection for when cards are voluntary
					var theftHand = ( System.Collections.Generic.List<Row> )currentPlayer.Get<Group<Row>>( "startingHand" );
					// The current player needs at least one card in the starting hand before the
					// car theft action can open.
					if ( theftHand.Count < 1 )
					{
						return false;
					}

					return true;

				case "PREPARE_HANDLE_CAR_THEFT":

					//make sure the current player hasn't already chosen an action
					if ( currentPlayer.Get<Text>( "chosenAction" ) != "none" )
					{
						return false;
					}

					//game.phase is "action"
					if ( game.Get<Text>( "phase" ) != "action" )
					{
						return false;
					}

					if ( !Helpers.IsSpecialCarTheft( state ) )
					{
						return false;
					}

					var axeLocation = game.Get<Row>( "specialCarTheftLocation" );
					var axeStreet = state.state["players"].Where( "street", axeLocation ).Get();
					int axeHere = axeStreet.Count;

					if ( game.Get<Row>( "supportVehicle" ) == axeLocation )
					{
						axeHere += 1;
					}
					if ( axeHere < 2 )
					{
						return false;
					}

					// player has to have a card, since 0 is a valid return and will skip the form player selection for when cards are voluntary
					var axeHand = ( System.Collections.Generic.List<Row> )currentPlayer.Get<Group<Row>>( "startingHand" );
					if ( axeHand.Count < 1 )
					{
						return false;
					}

					return true;

				case "HANDLE_CAR_THEFT":

					//make sure the board phase is "handleCarTheft"
					if ( game.Get<Text>( "phase" ) != "handleCarTheft" )
					{
						return false;
					}

					//check card legit
					if ( tokens.Length != 2 )
					{
						return false;
					}

					int axeID;
					if ( !int.TryParse( tokens[1], out axeID ) )
					{
						return false;
					}

					var axeTarget = state.staticData.data["policeCards"].Where( "index", axeID ).First();
					if ( axeTarget == null )
					{
						return false;
					}

					// make sure the card is in the hand
					var axeHand2 = ( System.Collections.Generic.List<Row> )currentPlayer.Get<Group<Row>>( "hand" );
					// In the handling phase the card must be in the current player's hand, not the
					// starting hand.
					if ( !axeHand2.Contains( axeTarget ) )
					{
						return false;
					}

					return true;

				case "CANCEL_HANDLE_CAR_THEFT":

					//Check general phase
					if ( game.Get<Text>( "phase" ) != "handleCarTheft" )
					{
						return false;
					}

					return true;


				case "MOVE_TO_ESCORT":
					//Check phase
					if ( game.Get<Text>( "phase" ) != "move" )
					{
						return false;
					}

					//proper selection
					if ( tokens.Length != 3 )
					{
						return false;
					}
					if ( (bool)game.Get<Bool>( "playerMoved" ) )
					{
						return false;
					}
					// confirm the location
					int escorterStart;
					if ( !int.TryParse( tokens[2], out escorterStart ) )
					{
						return false;
					}
					// The number of blocks requested cannot exceed the range reported for the
					// current player.
					int escorterRange = Helpers.GetRange( state );
					if ( escorterStart > escorterRange )
					{
						return false;
					}

					// The move must end exactly on the escort van's street.
					var escTo = (string)game.Get<Row>( "specialEscortVanLocation" ).Get<Text>( "name" );
					if ( tokens[1] != escTo )
					{
						return false;
					}

					// make sure the movement is correct
					var escortFromStreet = (string)currentPlayer.Get<Row>( "street" ).Get<Text>( "name" );
					var escorterPossible = Helpers.PossibleMoveDestinations( state, escortFromStreet, escorterStart );
					if ( !escorterPossible.Contains( tokens[1] ) )
					{
						return false;
					}

					return true;

				case "SUPPORT_MOVE_TO_ESCORT":
					//Check phase
					if ( game.Get<Row>( "supportVehicle" ) == null )
					{
						return false;
					}
					if ( game.Get<Text>( "phase" ) != "move" )
					{
						return false;
					}

					//proper selection
					if ( tokens.Length != 3 )
					{
						return false;
					}

					if ( (bool)game.Get<Bool>( "supportVehicleMoved" ) )
					{
						return false;
					}

					// confirm the location
					int supportEscorterStart;
					if ( !int.TryParse( tokens[2], out supportEscorterStart ) )
					{
						return false;
					}

					// The support vehicle's requested blocks cannot exceed its remaining moves.
					int supportEscorterStartRange = (int)(float)game.Get<Number>( "supportVehicleMovesLeft" );
					if ( supportEscorterStart > supportEscorterStartRange )
					{
						return false;
					}

					var supportEscTo = (string)game.Get<Row>( "specialEscortVanLocation" ).Get<Text>( "name" );
					if ( tokens[1] != supportEscTo )
					{
						return false;
					}

					// make sure the movement is correct
					var supportEscortFromStreet = (string)game.Get<Row>( "supportVehicle" ).Get<Text>( "name" );
					var supporEscorterPossible = Helpers.PossibleMoveDestinations( state, supportEscortFromStreet, supportEscorterStart );
					if ( !supporEscorterPossible.Contains( tokens[1] ) )
					{
						return false;
					}
					return true;

				case "ESCORT_TO":

					//Check phase
					if ( game.Get<Text>( "phase" ) != "move" )
					{
						return false;
					}

					//proper selection
					if ( tokens.Length != 3 )
					{
						return false;
					}
					if ( (bool)game.Get<Bool>( "playerMoved" ) )
					{
						return false;
					}
					// confirm the location
					int escorterStartL;
					if ( !int.TryParse( tokens[2], out escorterStartL ) )
					{
						return false;
					}
					int escorterRangeL = Helpers.GetRange( state );
					if ( escorterStartL > escorterRangeL )
					{
						return false;
					}

					// Escorting only starts when the player already stands on the van's street.
					// tokens[1] is then the destination within the requested range.
					if ( game.Get<Row>( "specialEscortVanLocation" ) != currentPlayer.Get<Row>( "street" ) )
					{
						return false;
					}

					// make sure the movement is correct
					var escortPLFromStreet = (string)currentPlayer.Get<Row>( "street" ).Get<Text>( "name" );
					var escorterPLPossible = Helpers.PossibleMoveDestinations( state, escortPLFromStreet, escorterStartL );
					if ( !escorterPLPossible.Contains( tokens[1] ) )
					{
						return false;
					}

					return true;

				case "SUPPORT_ESCORT_TO":
					//Check phase
					if ( game.Get<Row>( "supportVehicle" ) == null )
					{
						return false;
					}
					if ( game.Get<Text>( "phase" ) != "move" )
					{
						return false;
					}

					//proper selection
					if ( tokens.Length != 3 )
					{
						return false;
					}

					if ( (bool)game.Get<Bool>( "supportVehicleMoved" ) )
					{
						return false;
					}

					// confirm the location
					int supportEscorterStartL;
					if ( !int.TryParse( tokens[2], out supportEscorterStartL ) )
					{
						return false;
					}

					int supportEscorterStartRangeL = (int)(float)game.Get<Number>( "supportVehicleMovesLeft" );
					if ( supportEscorterStartL > supportEscorterStartRangeL )
					{
						return false;
					}

					// The support vehicle must already be on the van's street to escort it.
					if ( game.Get<Row>( "specialEscortVanLocation" ) != game.Get<Row>( "supportVehicle" ) )
					{
						return false;
					}

					// make sure the movement is correct
					var supportEscortPLFromStreet = (string)game.Get<Row>( "supportVehicle" ).Get<Text>( "name" );
					var supportEscorterPLPossible = Helpers.PossibleMoveDestinations( state, supportEscortPLFromStreet, supportEscorterStartL );
					if ( !supportEscorterPLPossible.Contains( tokens[1] ) )
					{
						return false;
					}
					return true;

				case "AIR_SUPPORT_REROLL_DEDICATED_OFFICER":

					if ( tokens.Length != 2 )
					{
						return false;
					}
					//Check phase
					if ( game.Get<Text>( "phase" ) != "dedicatedOfficerAirSupport" )
					{
						return false;
					}
					//validate card
					int reDedIndex;
					if ( !int.TryParse( tokens[1], out reDedIndex ) )
					{
						return false;
					}
					var reDedCard = state.staticData.data["policeCards"].Where( "index", reDedIndex ).First();
					if ( reDedCard == null )
					{
						return false;
					}
					//validate that it's air support
					if ( reDedCard.Get<Text>( "type" ) != "airsupport" )
					{
						return false;
					}
					//validate exists in a hand
					var reDedPlayers = state.state["players"].Get();
					var reDedFoundair = false;
					foreach ( var onePlayer in reDedPlayers )
					{
						// Any player's starting hand may supply the air support card.
						var playerhand = ( System.Collections.Generic.List<Row> )onePlayer.Get<Group<Row>>( "startingHand" );
						if ( playerhand.Contains( reDedCard ) )
						{
							reDedFoundair = true;
							break;
						}
					}

					if ( !reDedFoundair )
					{
						return false;
					}

					return true;

				case "AIR_SUPPORT_DONT_REROLL_DEDICATED_OFFICER":

					//Check phase
					if ( game.Get<Text>( "phase" ) != "dedicatedOfficerAirSupport" )
					{
						return false;
					}
					return true;
			}

			// Any command not listed above, and any case that breaks out without returning, is
			// refused.
			return false;
		}

		/// <summary>
		/// This wrapper passes the player's current street row on to the shared emergency adjacency
		/// test.
		/// </summary>
		private bool _AdjacentToThisEmergency( GameState state, Row player, int emergencyID )
		{
			var street = player.Get<Row>( "street" );

			return Helpers.AdjacentToThisEmergency( state, street, emergencyID );
		}

		#region found_effects

		private bool _Card_AllocateResources( GameState state )
		{
			// make sure the deck is not empty
			if ( !Helpers.CanPoliceCardsBeDrawn( state ) )
			{
				return false;
			}

			//action
			var game = state.state["game"].First();
			var currentPlayer = game.Get<Row>( "currentPlayer" );
			// This card needs a drawable police deck and the player on street "3n".
			if ( currentPlayer.Get<Row>( "street" ).Get<Text>( "name" ) == "3n" )
			{
				return true;
			}

			return false;
		}

		private bool _Card_Perspective( GameState state )
		{
			//cant be played if murderer is arrestable
			var game = state.state["game"].First();
			// Perspective cannot be played while the murderer is arrestable.
			if ( (bool)game.Get<Bool>( "murdererArrestable" ) )
			{
				return false;
			}

			return true;
		}

		private bool _Card_Donut( GameState state )
		{
			//test that we are in the correct phase
			//action
			var game = state.state["game"].First();
			var currentPlayer = game.Get<Row>( "currentPlayer" );
			if ( game.Get<Text>( "phase" ) != "action" )
			{
				return false;
			}

			//test that the player has not chosen an action
			//Still in action
			if ( currentPlayer.Get<Text>( "chosenAction" ) != "none" )
			{
				return false;
			}

			//test that the player is on the right square
			if ( currentPlayer.Get<Row>( "street" ).Get<Text>( "name" ) == "luna" )
			{
				return true;
			}

			return false;
		}

		private bool _Card_RequestAssistance( GameState state )
		{
			//based on the return-a-favor card's play rules
			var game = state.state["game"].First();
			var currentPlayer = game.Get<Row>( "currentPlayer" );
			var streetName = (string)currentPlayer.Get<Row>( "street" ).Get<Text>( "name" );
			// Candidates must be within 2 blocks of the current player.
			var possibleStreets = Helpers.PossibleMoveDestinations( state, streetName, 2 );

			var allPlayers = state.state["players"].Get();
			//test that there is another player in one or two blocks
			foreach ( var otherPlayer in allPlayers )
			{
				if ( otherPlayer == currentPlayer )
				{
					//you are not a candidate for this
					continue;
				}

				// verify that the non-current player is two blocks or less away
				var otherStreet = (string)otherPlayer.Get<Row>( "street" ).Get<Text>( "name" );
				// A player on the same street does not count as in range.
				if ( otherStreet == streetName )
				{
					continue;
				}
				if ( possibleStreets.Contains( otherStreet ) )
				{
					return true;
				}
			}
			return false;
		}

		private bool _Card_Stakeout( GameState state )
		{
			//test that the cops car is not "marked"
			var game = state.state["game"].First();
			var currentPlayer = game.Get<Row>( "currentPlayer" );
			// A stakeout cannot be played from a marked car.
			if ( currentPlayer.Get<Text>( "car" ) == "marked" )
			{
				return false;
			}

			var currentStreet = currentPlayer.Get<Row>( "street" );

			var streetEntries = (System.Collections.Generic.List<Row>)currentStreet.Get<Group<Row>>( "entries" );
			// The stakeout is playable if any hood on the current street still has punks.
			foreach ( var entry in streetEntries )
			{
				// make sure the possible movement squares are locations
				var hood = entry.Get<Number>( "hood" );
				if ( hood == null )
				{
					continue;
				}

				// determine if there are punks in this hood
				var gameLocationRow = state.state["gameLocations"].Where( "staticLocation", entry ).First();

				// make sure there are punks there to bust
				var punks = gameLocationRow.Get<Number>( "punks" );
				if ( punks != null && (float)punks > 0f )
				{
					return true;
				}
			}

			return false;
		}

		private bool _Card_OfficerAssistance( GameState state )
		{
			//action
			var game = state.state["game"].First();
			var currentPlayer = game.Get<Row>( "currentPlayer" );
			// Officer assistance is playable only from street "3n".
			if ( currentPlayer.Get<Row>( "street" ).Get<Text>( "name" ) == "3n" )
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// This card is always playable here. Its other conditions are handled elsewhere in the
		/// game flow.
		/// </summary>
		private bool _Card_Surveillance( GameState state )
		{
			//You need 2 cards in the same hood to play it.  But, it can also be played
			//in phases when 0 (zero) cards are needed.
			return true;
		}

		#endregion


		private bool _AmIAllowedToAct( string team, int player, string[] tokens, GameState state )
		{
			// A player number of zero or below is the server and skips every turn and identity
			// check below.
			if ( player <= 0 )
			{
				return true; //server may do anything
			}

			// The length test on this line guards tokens[0], and the checks below index tokens[0]
			// directly. Split always returns at least one element, so tokens[0] exists even for an
			// empty request.
			if ( tokens.Length > 0 && tokens[0] == "CHAT" )
			{
				return true;
			}

			// Character choice bypasses the turn check so that every seated player can pick during
			// setup. When the argument count matches, a player may only name itself: player 3 must
			// send "player3" as tokens[1]. Requests with a wrong token count pass here but are
			// refused by the length test in PleaseMayI.
			if ( tokens[0] == "CHOOSE_POLICE" ) // allow for character selection to allow any player that has joined to select characters, verification happens in main mayI
			{
				if ( tokens.Length == 3 )
				{
					string verificationID = "player" + player;
					if ( tokens[1] != verificationID )
					{
						return false;
					}
				}
				return true;
			}

			// Same rule as CHOOSE_POLICE. With two tokens, tokens[1] must be the sender's own
			// "player" + number id.
			if ( tokens[0] == "UNCHOOSE_POLICE" ) // allow for character selection to allow any player that has joined to select characters, verification happens in main mayI
			{
				if ( tokens.Length == 2 )
				{
					string verificationID = "player" + player;
					if ( tokens[1] != verificationID )
					{
						return false;
					}
				}
				return true;
			}

			// Anyone may ask to start the game. PleaseMayI then requires the phase to be
			// "choosePolice" and every player to hold a character.
			if ( tokens[0] == "BEGIN_GAME" ) // allow for character selection to allow any player that has joined to select characters, verification happens in main mayI
			{
				return true;
			}

			var game = state.state["game"].First();
			var currentPlayer = game.Get<Row>( "currentPlayer" );
			// Every remaining command is limited to the current player. The id is compared in the
			// "player" + number form used by the player rows.
			if ( currentPlayer.Get<Text>("playerID") != "player" + player )
			{
				return false; // only current player may manipulate the game
			}

			return true;
		}
	}
}
