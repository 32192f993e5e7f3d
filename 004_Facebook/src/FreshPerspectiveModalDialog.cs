/*
 * Lets the current player pick the clue deck a perspective card comes from, and preview decks
 * before choosing. OnCreate shows only decks whose size in the game row is above zero, re-enables
 * their long-press buttons, hides the preview and opens at the player's portrait. ChooseDeck and
 * CancelPeek send their commands only when PleaseMayI allows them, and CancelPeek also disables
 * the deck buttons. The dialog dismisses itself on a PERSPECTIVE_CARD or PHASE event.
 */
using GaldaTec.RulesEngine;
using UnityEngine;
using HardCore.Blackboard;

public class FreshPerspectiveModalDialog : AbstractModalDialog
{
	[SerializeField]
	private GameObject murderWeaponDeck;
	[SerializeField]
	private GameObject witnessDeck;
	[SerializeField]
	private GameObject crimeSceneDeck;
	[SerializeField]
	private GameObject morgueDeck;
	[SerializeField]
	private GameObject deckPreview;
	[SerializeField]
	private InvestigationDeckWidget deckWidget;

	protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
	{
		// setup deck visibility / state
		bool murderWeaponCardsExist = (GetDeckCount(state, "weapon") > 0);
		bool witnessCardsExist = (GetDeckCount(state, "witness") > 0);
		bool crimeSceneCardsExist = (GetDeckCount(state, "crimescene") > 0);
		bool morgueCardsExist = (GetDeckCount(state, "morgue") > 0);
		murderWeaponDeck.SetActive(murderWeaponCardsExist);
		witnessDeck.SetActive(witnessCardsExist);
		crimeSceneDeck.SetActive(crimeSceneCardsExist);
		morgueDeck.SetActive(morgueCardsExist);

		// make sure to set these to true, because they might have been reset
		murderWeaponDeck.GetComponent<LongPressButton>().interactable = true;
		witnessDeck.GetComponent<LongPressButton>().interactable = true;
		crimeSceneDeck.GetComponent<LongPressButton>().interactable = true;
		morgueDeck.GetComponent<LongPressButton>().interactable = true;

		// Deactivate the deck preview widget
		deckPreview.SetActive(false);

		// open the dialog
		Row currentPlayerInfo = state.state["game"].First().Get<Row>("currentPlayer");
		string policeId = (string)currentPlayerInfo.Get<Row>("police").Get<Text>("id");
		Vector2 position = UI.Instance.GameplayScreen.GetPlayerPortraitPosition(policeId);
		Open(position);
	}

	protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
	{
		switch (tokens[0])
		{
			case "PERSPECTIVE_CARD":
			case "PHASE":
				UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
				break;
		}
	}

	public void ChooseDeck(string deck)
	{
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen screen = UI.Instance.GameplayScreen;
		// A deck argument of weapon gives CHOOSE_PERSPECTIVE_DECK\weapon. Unlike CancelPeek,
		// choosing leaves the buttons enabled.
		string moveString = "CHOOSE_PERSPECTIVE_DECK\\" + deck;

		if (screen.PleaseMayI(moveString))
			gameState.SetCommand(moveString);
	}

	public void PreviewDeck(string deck)
	{
		deckPreview.SetActive(true);
		// The single-argument BuildDeck is used here, with no known-cards string.
		deckWidget.BuildDeck(deck);
	}

	public void CancelPeek()
	{
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen screen = UI.Instance.GameplayScreen;
		string moveString = "CANCEL_PERSPECTIVE_DECK";

		if (screen.PleaseMayI(moveString))
		{
			gameState.SetCommand(moveString);
			murderWeaponDeck.GetComponent<LongPressButton>().interactable = false;
			witnessDeck.GetComponent<LongPressButton>().interactable = false;
			crimeSceneDeck.GetComponent<LongPressButton>().interactable = false;
			morgueDeck.GetComponent<LongPressButton>().interactable = false;
		}
	}

	private int GetDeckCount(GameState state, string target)
	{
		// The target is joined into clue_<target>DeckSize, for example clue_weaponDeckSize, and
		// the float is then truncated toward zero.
		float count = (float)state.state["game"].First().Get<Number>("clue_" + target + "DeckSize");
		return (int)count;
	}
}
