using System;
using System.Collections.Generic;
using HardCore;
using HardCore.Blackboard;

namespace Precinct
{
	/// <summary>
	/// Server-side deck management class. This class is currently integrated with HardCore Blackboard, but it has been developed with the intent 
	/// to be eventually integrated seamlessly with HardCore rulesengine
	/// </summary>
	public static class ServerDeck
	{
		/// <summary>
		/// Intializes a new deck that persists in the server state with the given deckName.
		/// </summary>
		/// <param name="deckName">The name (eg. Primary) that this deck will be listed in the server State as</param>
		/// <param name="cards">The list of all the cards to initialize the deck with.</param>
		/// <param name="state">The ServerState to add the deck to</param>
		public static void Init (string deckName, List<Row> cards, Database state)
		{
			Group<Row> gRows = new Group<Row>();
			foreach( Row r in cards)
			{
				gRows.Add( r );
			}
				
			Group<Text> gBools = new Group<Text>();
			foreach( Row r in cards)
			{
				// Each card gets a matching "N" flag, so position i in the known list describes
				// position i in the deck.
				gBools.Add( "N" );
			}
				
			state[ "serverDeck_" + deckName ].New()["cards"] = gRows;
			state[ "serverKnown_" + deckName ].New()["cards"] = gBools;
				
			List<Text> gKnown = state[ "serverKnown_" +deckName ].First().Get<Group<Text>>("cards");
				
			state[ "serverDiscards_" + deckName ].New()["cards"] = new Group<Row>();
				
			// The shuffle also resets every flag to "N".
			ShuffleDeck( deckName, state );
		}
		
		/// <summary>
		/// Draws the top card from the specified deck.
		/// </summary>
		/// <param name="deckName">The name of the deck to draw from in ServerState</param>
		/// <returns>a copy of the top card</returns>
		public static Row Draw (string deckName, Database state)
		{
			List<Row> gRows = state[ "serverDeck_" + deckName ].First().Get<Group<Row>>("cards");
			List<Text> gKnown = state[ "serverKnown_" + deckName ].First().Get<Group<Text>>("cards");
			// An empty deck returns null and leaves the state unchanged.
			if( gRows.Count == 0 )
			{
				return null;
			}
			Row cardDrawn = gRows[0];
			gRows.RemoveAt( 0 );
			// Removing the flag at the same position keeps the known list lined up with the deck.
			gKnown.RemoveAt(0);
				
			Group<Row> lastRows = new Group<Row>();
			Group<Text> lastKnown = new Group<Text>();
			foreach( Row r in gRows )
			{
				lastRows.Add( r );
			}
			foreach( Text b in gKnown )
			{
				lastKnown.Add( b );
			}
				
			// The remaining cards are written back as new Group objects rather than the lists that
			// were read.
			state[ "serverDeck_" + deckName ].First()["cards"] = lastRows;
			state[ "serverKnown_" + deckName ].First()["cards"] = lastKnown;
				
			return cardDrawn;
		}
		
		/// <summary>
		/// Discards the card into the discard pile in ServerState
		/// Warning - this adds the card to the discard pile regardless of whether or not it is in the deck.
		/// This can cause unexpected errors if duplicates of cards exist in the deck.
		/// For now, any Discard calls that result in the same/identical card being in the discard pile twice
		/// will not add that card to the discard pile at all. This function will also output a Warning to the console.
		/// </summary>
		/// <param name="deckName">The name of the deck's discard pile to add the card to in ServerState,</param>
		/// <param name="card">The card to discard.</param>
		public static void Discard (string deckName, Row card, Database state)
		{
			Group<Row> gDiscards = state[ "serverDiscards_" + deckName ].First().Get<Group<Row>>("cards");
			List<Row> discards = gDiscards;
			// Contains uses the Row's own equality, so a card already in the pile is reported and
			// not added again.
			if( discards.Contains( card ) )
			{
				Debug.Warning("DOUBLE DISCARD of " + card.Get<Text>("name"));
			}
			else
			{
				gDiscards.Add( card );
			}
				
			state[ "serverDiscards_" + deckName ].First()["cards"] = gDiscards;
		}
		
		/// <summary>
		/// Buries the card in the deck by putting it at the end of the deck.
		/// This function assumes the card is already initialized on the table, so it does not add it to the table
		/// </summary>
		/// <param name="deckName">The name of the deck to bury the card in.</param>
		/// <param name="card">The card to bury.</param>
		public static void Bury (string deckName, Row card, Database state)
		{
			Group<Row> gRows = state[ "serverDeck_" + deckName ].First().Get<Group<Row>>("cards");
			gRows.Add( card );
			state[ "serverDeck_" + deckName ].First()["cards"] = gRows;
				
			Group<Text> gKnown = state[ "serverKnown_" + deckName ].First().Get<Group<Text>>("cards");
			// A buried card goes to the bottom and is marked known, keeping both lists the same
			// length.
			gKnown.Add( "Y" );
			state[ "serverKnown_" + deckName ].First()["cards"] = gKnown;
		}
		//Place - just places a card on the top of the deck
		
		/// <summary>
		/// Places the card on the top of the deck.
		/// </summary>
		/// <param name="deckName">The name of the deck in ServerState</param>
		/// <param name="card">The card to place on top.</param>
		public static void PlaceOnTop (string deckName, Row card, Database state)
		{
			List<Row> gRows = state[ "serverDeck_" + deckName ].First().Get<Group<Row>>("cards");
			gRows.Insert( 0, card );
			Group<Row> lastRows = new Group<Row>();
			foreach( Row r in gRows )
			{
				lastRows.Add( r );
			}
			state[ "serverDeck_" + deckName ].First()["cards"] = lastRows;
				
			List<Text> gKnown = state[ "serverKnown_" + deckName ].First().Get<Group<Text>>("cards");
			// The flag is inserted at index 0 to match the card inserted at the top.
			gKnown.Insert( 0, "Y" ); //The top card is always known
			Group<Text> lastKnown = new Group<Text>();
			foreach( Text b in gKnown )
			{
				lastKnown.Add( b );
			}
			state[ "serverKnown_" + deckName ].First()["cards"] = lastKnown;
		}

		/// <summary>
		/// The new list has as many "N" entries as the old known list had. This keeps the known
		/// flags matching the card positions only if both lists were the same length before.
		/// </summary>
		private static void _InternalShuffleDoneSoClearKnown (string deckName, Database state)
		{
			List<Text> gKnown = state[ "serverKnown_" + deckName ].First().Get<Group<Text>>("cards");
			Group<Text> gKnownReset = new Group<Text>();
			foreach( Text b in gKnown )
			{
				gKnownReset.Add( "N" );
			}
			state[ "serverKnown_" + deckName ].First()["cards"] = gKnownReset;
		}
		
		private static Group<Row> _InternalShuffleNoDBWrite (List<Row> cards, bool debugLeaveTopCard)
		{
			// An empty deck returns an empty Group before cards[0] is read.
			if( cards.Count == 0 )
			{
				return new Group<Row>();
			}
			
			Row top = cards[0];
			
			Random rand = new Random();
			// Each pass moves one randomly chosen card to the bottom, and 1000 passes run whatever
			// the deck size. The list passed in is reordered in place, and a fresh Group is built
			// from it for the write.
			for( int i = 0; i < 1000; i++ )
			{
				int r = rand.Next( 0, cards.Count);
				Row cardAtR = cards[r];
				cards.RemoveAt( r );
				cards.Add( cardAtR );
			}
			
			if( debugLeaveTopCard )
			{
				// Takes out the first card equal to the saved top card and puts it back at index
				// 0, so the order below it stays shuffled.
				cards.Remove( top );
				cards.Insert( 0, top );
			}
				
			Group<Row> shuffled = new Group<Row>();
			foreach( Row r in cards )
			{
				shuffled.Add( r );
			}
		
			return shuffled;
		}
		
		/// <summary>
		/// Adds the discard pile to the end of the deck, shuffles it, and clears the discard pile. Assumes the discarded cards are already on the table, so recreates cards.
		/// </summary>
		/// <param name="deckName">The name of the deck in ServerState</param>
		public static void AddDiscardsAndReshuffle (string deckName, Database state)
		{
			List<Row> deck = state[ "serverDeck_" + deckName ].First().Get<Group<Row>>("cards");
			List<Row> discards = state[ "serverDiscards_" + deckName ].First().Get<Group<Row>>("cards");
			Group<Text> gKnown = state[ "serverKnown_" + deckName ].First().Get<Group<Text>>("cards");
			
			//Add Discard pile to the end of the server's deck
			List<Row> totalCards = deck;
			totalCards.AddRange( discards );
			
			//Also update the known cards, since the discard always starts with known cards
			foreach( Row r in discards )
			{
				// Adds one flag per discarded card, so the known list has as many entries as the
				// deck before the flags are reset.
				gKnown.Add( "N" );
			}
			
			// The deck list now holds the old deck followed by the discards, and that combined
			// list is what gets shuffled.
			Group<Row> shuffled = _InternalShuffleNoDBWrite( totalCards, false );
				
			state[ "serverDeck_" + deckName ].First()["cards"] = shuffled;
			
			//Reset the discard pile
			state[ "serverDiscards_" + deckName ].First()["cards"] = new Group<Row>();
				
			// Runs after the new deck is written, so every position in the reshuffled deck is
			// marked unknown.
			_InternalShuffleDoneSoClearKnown( deckName, state );
		}
		
		/// <summary>
		/// Shuffles the deck.
		/// </summary>
		/// <param name="deckName">The name of the deck in ServerState</param>
		/// <param name="debugLeaveTopCard">Defaults to false, keeps top card in place so debugging is easier. Otherwise randomizes the order.</param>
		public static void ShuffleDeck (string deckName, Database state, bool debugLeaveTopCard = false)
		{
			List<Row> gRows = state[ "serverDeck_" + deckName ].First().Get<Group<Row>>("cards");
			
			Group<Row> shuffled = _InternalShuffleNoDBWrite(gRows, debugLeaveTopCard);
			state[ "serverDeck_" + deckName ].First()["cards"] = shuffled;
			
			_InternalShuffleDoneSoClearKnown( deckName, state );
		}
		
		/// <summary>
		/// Gets the known status of the deck as a string of numbers, separated by commas denoting the index of the card.
		/// For instance "1,2,-1,-1,-1,-1,-1,-1,-1,-1"
		/// </summary>
		/// <returns>The status of which ones are known, as a string separated by commas.</returns>
		public static string GetKnownStatus (string deckName, Database state)
		{
			string knownStatus = "";
			
			List<Text> gKnown = state[ "serverKnown_" + deckName ].First().Get<Group<Text>>("cards");
			List<Row> serverDeck = state[ "serverDeck_" + deckName ].First().Get<Group<Row>>("cards");
			// Walks the known list and reads the deck at the same position, so the deck must be at
			// least as long as the known list.
			for( int i = 0; i < gKnown.Count; i++ )
			{
				// A known card shows its stored "index" number, converted from Number to int.
				// Unknown cards show -1. For example, known flags Y,N with the top card's index 7
				// give "7,-1".
				if( gKnown[i] == "Y" )
				{
					knownStatus += (int)(float)serverDeck[i].Get<Number>("index");
				}
				else
				{
					knownStatus += "-1";
				}
				
				// Puts a comma after every entry except the last. An empty known list gives an
				// empty string.
				if( i != gKnown.Count - 1)
				{
					knownStatus += ",";
				}
			}
			return knownStatus;
		}
		
		/// <summary>
		/// Counts the number of cards in the deck.
		/// </summary>
		/// <returns>The number cards.</returns>
		public static int CountCards (string deckName, Database state)
		{
			List<Row> gRows = state[ "serverDeck_" + deckName ].First().Get<Group<Row>>("cards");
			List<Text> gKnown = state[ "serverKnown_" + deckName ].First().Get<Group<Text>>("cards");
			// A size mismatch only logs a warning. The count returned is always the deck's card
			// count.
			if( gRows.Count != gKnown.Count )
			{
				Debug.Warning( "<" + deckName + "> Error -- Known cards is different size from Actual cards" );
			}
			
			return gRows.Count;
		}
	}
}
