/*
 * Asks the current player whether to reshuffle the perspective deck. OnCreate shows that deck with
 * its known-cards string and opens at the player's portrait. Shuffle and DontShuffle each send a
 * fixed yes or no command when PleaseMayI allows it, and the dialog dismisses itself on either
 * shuffle result event.
 */
using GaldaTec.RulesEngine;
using UnityEngine;
using HardCore.Blackboard;

public class FreshPerspectiveChoiceDialog : AbstractModalDialog
{
	[SerializeField]
	private InvestigationDeckWidget deckWidget;

	protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
	{
		// get deck information
		Row gameInfo = state.state["game"].First();
		string deckName = (string)gameInfo.Get<Text>("perspectiveDeck");
		// The known-cards key is built from the deck name, so a deck named witness is read from
		// knownCards_witness.
		string knownString = (string)gameInfo.Get<Text>("knownCards_" + deckName);

		// setup deck
		deckWidget.BuildDeck(deckName, knownString);

		Row currentPlayerInfo = gameInfo.Get<Row>("currentPlayer");
		string policeId = (string)currentPlayerInfo.Get<Row>("police").Get<Text>("id");
		Vector2 position = UI.Instance.GameplayScreen.GetPlayerPortraitPosition(policeId);
		Open(position);
	}

	protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
	{
		// Any other first token leaves the dialog open.
		switch (tokens[0])
		{
			case "DID_SHUFFLE_PERSPECTIVE_DECK":
			case "DID_NOT_SHUFFLE_PERSPECTIVE_DECK":
				UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
				break;
		}
	}

	public void Shuffle()
	{
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen screen = UI.Instance.GameplayScreen;
		string moveString = "RESHUFFLE_PERSPECTIVE_DECK_YES";
		if (screen.PleaseMayI(moveString))
			gameState.SetCommand(moveString);
	}

	public void DontShuffle()
	{
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen screen = UI.Instance.GameplayScreen;
		string moveString = "RESHUFFLE_PERSPECTIVE_DECK_NO";
		if (screen.PleaseMayI(moveString))
			gameState.SetCommand(moveString);
	}
}
