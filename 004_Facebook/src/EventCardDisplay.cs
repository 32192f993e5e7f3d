/*
 * Previews event cards from the inspector. While a game state is loaded, it finds the row in the
 * static "eventCards" table whose "index" equals OverrideCardIndex and shows that row's title in
 * OverrideCardTitle. Ticking Show opens the matching popup once. The lookup is cached and redone
 * only when the index changes. With no current state, the cache is cleared and the title reports
 * that no game is loaded.
 */
using HardCore.Blackboard;

using UnityEngine;

public class EventCardDisplay : MonoBehaviour {
	
	public bool Show;
	[Range(0,37)]
	public int OverrideCardIndex;
	public string OverrideCardTitle;

	UnityGameState gameState;
	Row cachedOverrideCard;
	/// <summary>
	/// -1 lies outside the inspector range, so the first Update with a loaded state performs the
	/// lookup.
	/// </summary>
	int cachedOverrideCardIndex = -1;

	void Start () {
		this.gameState = UI.Instance.GameState;
	}

	void Update () {
		if( gameState.CurrentState != null ) {
			if( this.cachedOverrideCardIndex != this.OverrideCardIndex ) {
				this.cachedOverrideCardIndex = this.OverrideCardIndex;
				this.cachedOverrideCard = this.gameState.CurrentState.staticData.data["eventCards"].Where("index", this.cachedOverrideCardIndex).First();
				this.OverrideCardTitle = (this.cachedOverrideCard != null) ? this.cachedOverrideCard.Get<Text>("title") : "Card Not Found!";
			}
			if( this.Show ) {
				// Show is cleared before use so each tick opens a single popup. If no card was
				// found, the request is consumed with no effect.
				this.Show = false;
				if( this.cachedOverrideCard != null ) {
					this.ShowCard(this.cachedOverrideCard);
				}
			}
		} else {
			this.cachedOverrideCardIndex = -1;
			this.cachedOverrideCard = null;
			this.OverrideCardTitle = "No Game Loaded!";
		}
			
	}

	void ShowCard( Row card ) {
		string title = card.Get<Text>("title");
		// The title picks the popup kind: five titles open a memorandum, seven open an incident,
		// and any other title opens an emergency.
		switch( title ) {
		case "Escort Van":
		case "Optional Training":
		case "Dedicated Officer":
		case "Problems in the Hood":
		case "Overburdened":
			UI.Instance.GameplayScreen.DetailPopupHandler.CreateMemorandumPopup( this.gameState.CurrentState, card );
			break;
		case "Crime Wave":
		case "Jail Break":
		case "Officer Down":
		case "Street Riot":
		case "Gas Leak":
		case "Detainees Run Amok":
		case "Car Theft":
			UI.Instance.GameplayScreen.DetailPopupHandler.CreateIncidentPopup( this.gameState.CurrentState, card, true );
			break;
		default:
			UI.Instance.GameplayScreen.DetailPopupHandler.CreateEmergencyPopup( this.gameState.CurrentState, card, true );
			break;
		}
	}
}
