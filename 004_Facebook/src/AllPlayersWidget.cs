/*
 * Lays out one widget per player from the game state, then routes calls to those widgets. Calls
 * that name a player ID, police ID or card index try the current-player widget first and then walk
 * the other-player widgets. Create must run before these lookups, because it binds player rows to
 * widgets, shows the used widgets and hides the spare ones. Highlight and close-hand calls go out
 * to every widget.
 */
using System.Collections.Generic;
using UnityEngine;
using HardCore.Blackboard;
using GaldaTec;
using GaldaTec.RulesEngine;

public class AllPlayersWidget : MonoBehaviour {

	/////////////////////////////
	// INSPECTOR EXPOSED FIELDS
	/////////////////////////////
	
	[SerializeField]
	private CurrentPlayerWidget currentPlayerWidget = null;
	/// <summary>
	/// Pool filled in sorted player order. Slots that Create does not use are deactivated.
	/// </summary>
	[SerializeField]
	private OtherPlayerWidget[] otherPlayerWidgets = null;

	/////////////////////////////
	// PUBLIC PROPERTIES
	/////////////////////////////

	public CurrentPlayerWidget CurrentPlayerWidget { get { return currentPlayerWidget; } }

	/////////////////////////////
	// PUBLIC METHODS
	/////////////////////////////
	
	public void Create( GameState state ) {
		// The "game" table is read as a single row, and its "currentPlayer" entry marks whose turn
		// it is.
		Row gameInfo = state.state["game"].First();
		int myTeam = UI.Instance.GameplayScreen.MyTeam;
		bool isOnlineMode = UI.Instance.FlowMan.OnlineMode;

		Row currentPlayerInfo = gameInfo.Get<Row>("currentPlayer");
		List<Row> playerRows = state.state["players"].Get();
		// Sorting by the playerID string keeps widget order stable between calls. Under string
		// comparison "player10" sorts before "player2".
		playerRows.Sort( SortPlayers );
		int otherIndex = 0;
		// Online, the local team gets the current-player widget, whoever's turn it is. Offline,
		// the widget goes to the player whose turn it is.
		if ( isOnlineMode ) {
			for ( int i = 0; i < playerRows.Count; i++ ) {
				Row playerInfo = playerRows[i];
				AbstractPlayerWidget widget = null;
				string playerID = playerInfo.Get<Text>("playerID");
				// Drops as many leading characters as "player" has, so "player3" becomes "3" and
				// parses to 3 for the comparison with MyTeam.
				playerID = playerID.Remove( 0, "player".Length );
				int playerVal = 0;
				// If parsing fails, playerVal stays 0, and that row only matches when MyTeam is 0.
				int.TryParse( playerID, out playerVal );
				if ( playerVal == myTeam ) {
					widget = currentPlayerWidget;
				}
				else {
					widget = otherPlayerWidgets[otherIndex];
					otherIndex++;
				}
				widget.gameObject.SetActive( true );
				// The widget is highlighted only when its row is the game's current-player row.
				widget.SetHighlight( playerInfo == currentPlayerInfo );
				widget.Create( state, playerInfo );
				// Sibling index follows the sorted position, so the on-screen order matches the
				// sort and not the widget pool order.
				widget.RectTransform.SetSiblingIndex( i );
			}
		} else {
			for ( int i = 0; i < playerRows.Count; i++ ) {
				Row playerInfo = playerRows[i];
				AbstractPlayerWidget widget = null;
				// Offline, the turn owner takes the current-player widget and everyone else fills
				// the other slots in order.
				if ( playerInfo == currentPlayerInfo ) {
					widget = currentPlayerWidget;
				}
				else {
					widget = otherPlayerWidgets[otherIndex];
					otherIndex++;
				}
				widget.gameObject.SetActive( true );
				widget.SetHighlight( playerInfo == currentPlayerInfo );
				widget.Create( state, playerInfo );
				widget.RectTransform.SetSiblingIndex( i );
			}
		}
		
		//Off others
		for ( int i = otherIndex; i < otherPlayerWidgets.Length; i++ ) {
			// Hides the leftover slots so widgets bound on an earlier Create with more players do
			// not stay visible.
			otherPlayerWidgets[i].gameObject.SetActive( false );
		}
	}

	public void ProcessEvent( string[] tokens, GameState state ) {
		// Only DISCARD_POLICECARD is handled; any other event token is ignored. tokens[1] must be
		// an integer card index.
		switch( tokens[0] ) {
			case "DISCARD_POLICECARD":
				if ( tokens.Length > 1 ) {
					int cardIndex = -1;
					if ( int.TryParse( tokens[1], out cardIndex ) ) {
						PlayerPoliceCard card = currentPlayerWidget.GetPoliceCard( cardIndex );
						if ( card ) {
							currentPlayerWidget.Discard( card );
						} else {
							// Stops at the first other-player widget that returns a card for the
							// index.
							foreach ( OtherPlayerWidget widget in otherPlayerWidgets ) {
								card = widget.GetPoliceCard( cardIndex );
								if ( card ) {
									widget.Discard( card );
									break;
								}
							}
						}
					}
				}
				break;
		}
	}

	public void RedoHighlightsForAirSupport() {
		currentPlayerWidget.RedoHighlightsForAirSupport();
		foreach ( OtherPlayerWidget widget in otherPlayerWidgets ) {
			widget.RedoHighlightsForAirSupport();
		}
	}

	public void RedoHighlightsForBustPunks() {
		currentPlayerWidget.RedoHighlightsForBustPunks();
		foreach ( OtherPlayerWidget widget in otherPlayerWidgets ) {
			widget.RedoHighlightsForBustPunks();
		}
	}

	public void RedoHighlightsForEmergency() {
		currentPlayerWidget.RedoHighlightsForEmergency();
		foreach ( OtherPlayerWidget widget in otherPlayerWidgets ) {
			widget.RedoHighlightsForEmergency();
		}
	}

	public void RedoHighlightsForInvestigate() {
		currentPlayerWidget.RedoHighlightsForInvestigate();
		foreach ( OtherPlayerWidget widget in otherPlayerWidgets ) {
			widget.RedoHighlightsForInvestigate();
		}
	}

	/// <summary>
	/// Car theft highlights are refreshed only on the current-player widget.
	/// </summary>
	public void RedoHighlightsForCarTheft() {
		currentPlayerWidget.RedoHighlightsForCarTheft();
	}

	public void RedoHighlightsForDiscard() {
		currentPlayerWidget.RedoHighlightsForDiscard();
		foreach ( OtherPlayerWidget widget in otherPlayerWidgets ) {
			widget.RedoHighlightsForDiscard();
		}
	}

	public void CloseAllHands( ) {
		currentPlayerWidget.CloseHand();
		foreach ( OtherPlayerWidget widget in otherPlayerWidgets ) {
			widget.CloseHand();
		}
	}

	public void OpenCurrentPlayerHand( Database state ) {
		Row gameInfo = state["game"].First();
		Row currentPlayerInfo = gameInfo.Get<Row>("currentPlayer");
		// When there is no current player, no hand is opened.
		if ( currentPlayerInfo != null ) {
			string playerID = currentPlayerInfo.Get<Text>("playerID");
			OpenHand( playerID );
		}
	}

	public void OpenHand( string playerID ) {
		if ( currentPlayerWidget.PlayerIdEquals( playerID ) ) {
			currentPlayerWidget.OpenHand();
		} else {
			foreach ( OtherPlayerWidget widget in otherPlayerWidgets ) {
				if ( widget.PlayerIdEquals( playerID ) ) {
					widget.OpenHand();
				}
			}
		}
	}

	public void Discard( PlayerPoliceCard card ) {
		if ( card ) {
			// The card's "index" Number is cast through float to int, so any fraction is
			// truncated.
			int cardIndex = (int)(float)card.CardInfo.Get<Number>("index");
			if ( currentPlayerWidget.HasCard( cardIndex ) ) {
				currentPlayerWidget.Discard( card );
				return;
			} else {
				// If the current player does not hold the card, each other widget reporting that
				// index gets the discard. The loop does not break.
				foreach ( OtherPlayerWidget widget in otherPlayerWidgets ) {
					if ( widget.HasCard( cardIndex ) ) {
						widget.Discard( card );
					}
				}
			}
		}
	}
	
	//returns true when the card is added to the hand
	public bool AddCardToHand( string playerID, PlayerPoliceCard card ) {
		float addTime;
		return AddCardToHand( playerID, card, out addTime );
	}
	
	/// <summary>
	/// Routes by playerID. If no widget matches, it returns false and addTime is 0.
	/// </summary>
	public bool AddCardToHand( string playerID, PlayerPoliceCard card, out float addTime ) {
		if ( currentPlayerWidget.PlayerIdEquals( playerID ) ) {
			return currentPlayerWidget.AddCardToHand( card, out addTime );
		} else {
			foreach ( OtherPlayerWidget widget in otherPlayerWidgets ) {
				if ( widget.PlayerIdEquals( playerID ) ) {
					return widget.AddCardToHand( card, out addTime );
				}
			}
		}
		addTime = 0.0f;
		return false;
	}
	
	public void ReturnCardToHand( PlayerPoliceCard card ) {
		if ( card ) {
			int cardIndex = (int)(float)card.CardInfo.Get<Number>("index");
			if ( currentPlayerWidget.HasCard( cardIndex ) ) {
				currentPlayerWidget.ReturnCard( card );
				return;
			} else {
				// Same search as Discard: this is not stopped at the first matching widget.
				foreach ( OtherPlayerWidget widget in otherPlayerWidgets ) {
					if ( widget.HasCard( cardIndex ) ) {
						widget.ReturnCard( card );
					}
				}
			}
		}
	}
	
	public PlayerPoliceCard GetPoliceCard ( int cardIndex ) {
		// HasCard is checked before GetPoliceCard. Returns null when no widget holds the index.
		if ( currentPlayerWidget.HasCard( cardIndex ) ) {
			return currentPlayerWidget.GetPoliceCard( cardIndex );
		} else {
			foreach ( OtherPlayerWidget widget in otherPlayerWidgets ) {
				if ( widget.HasCard( cardIndex ) ) {
					return widget.GetPoliceCard( cardIndex );
				}
			}
		}
		
		return null;
	}

	public Vector2 GetPlayerPortraitPosition( string policeId, RectTransform rect ) {
		if ( currentPlayerWidget.PoliceIdEquals( policeId ) ) {
			return currentPlayerWidget.GetPortraitPosition( rect );
		} else {
			foreach ( OtherPlayerWidget widget in otherPlayerWidgets ) {
				if ( widget.PoliceIdEquals( policeId ) ) {
					return widget.GetPortraitPosition( rect );
				}
			}
		}

		// Vector2.zero is returned when no widget has that police ID, so callers cannot tell a
		// miss from a real zero position.
		return Vector2.zero;
	}
	
	public Vector2 GetPlayerHandPosition( string policeId, RectTransform rect ) {
		if ( currentPlayerWidget.PoliceIdEquals( policeId ) ) {
			return currentPlayerWidget.GetPlayerHandPosition( rect );
		} else {
			foreach ( OtherPlayerWidget widget in otherPlayerWidgets ) {
				if ( widget.PoliceIdEquals( policeId ) ) {
					return widget.GetPlayerHandPosition( rect );
				}
			}
		}
		return Vector2.zero;
	}
		
	public Vector2 GetCardPosition( int cardIndex, RectTransform rect ) {
		if ( currentPlayerWidget.HasCard( cardIndex ) ) {
			return currentPlayerWidget.GetCardPosition( cardIndex, rect );
		} else {
			foreach ( OtherPlayerWidget widget in otherPlayerWidgets ) {
				if ( widget.HasCard( cardIndex ) ) {
					return widget.GetCardPosition( cardIndex, rect );
				}
			}
		}

		return Vector2.zero;
	}
	
	public Tuple<string, int> GetIdAndIndexForCard( Row cardInfo ) {
		Tuple<string,int> ret = currentPlayerWidget.GetIdAndIndexForCard( cardInfo );
		// A null result means the current widget does not know the card, so the other widgets are
		// asked in order and the first non-null answer wins.
		if ( ret == null ) {
			foreach ( OtherPlayerWidget widget in otherPlayerWidgets ) {
				ret = widget.GetIdAndIndexForCard( cardInfo );
				if ( ret != null ) {
					break;
				}
			}
		}
		return ret;
	}
	
	/////////////////////////////
	// PRIVATE METHODS
	/////////////////////////////
	
	private int SortPlayers( Row left, Row right ) {
		string leftPlayerID = left.Get<Text>("playerID");
		string rightPlayerID = right.Get<Text>("playerID");
		// Comparison for List.Sort: negative, zero or positive by playerID string order.
		return leftPlayerID.CompareTo( rightPlayerID );
	}
}
