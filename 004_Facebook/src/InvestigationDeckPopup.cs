/*
 * Shows an investigation deck by name: its title, its deck-back sprite, the cards already known
 * from the game row, and buttons to investigate now or after ending movement. SetInfo caches the
 * deck name, and every command string here is built from it, so SetInfo must run before any click
 * handler.
 */
using UnityEngine;
using UnityEngine.UI;
using HardCore.Blackboard;
using GaldaTec.RulesEngine;

public class InvestigationDeckPopup : MonoBehaviour
{
	[SerializeField]
	private UnityEngine.UI.Text titleText;

	[SerializeField]
	private Image deckImage;

	[SerializeField]
	private GameObject investigateButton;

	[SerializeField]
	private GameObject endMoveAndInvestigateButton;

	[SerializeField]
	private InvestigationDeckWidget deckWidget;
	private string cachedName;

	public void SetInfo(string name, string displayName, string location, int quantity)
	{
		titleText.text = displayName;

		var asset = UI.Instance.Assets.GetInvestigationDeck(name);
		deckImage.sprite = asset.deckBackSprite;
		// Set before RefreshActionButtons, which builds its PREPARE_INVESTIGATE checks from this
		// name.
		cachedName = name;
		var game = UI.Instance.GameState;
		RefreshActionButtons(game.CurrentState);
		// Reads a text field named per deck, e.g. deck abc reads knownCards_abc, and passes it to
		// the widget.
		var knownCards = (string)game.CurrentState.state["game"].First().Get<HardCore.Blackboard.Text>("knownCards_" + name);
		deckWidget.BuildDeck(name, knownCards);
	}

	public void OnEndMoveAndHandleButtonClicked()
	{
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;

		string prepareInvestigateCommand = "MOVEMENT_PHASE_TEST_PREPARE_INVESTIGATE" + "\\" + cachedName;

		// When allowed, moves to the player's current street only if it is a reachable
		// destination, then queues PREPARE_INVESTIGATE for this deck as a pending PHASE command.
		if (gameplayScreen.PleaseMayI(prepareInvestigateCommand))
		{
			UI.Instance.GameplayScreen.DetailPopupHandler.DismissCurrentPopup();
			var currentPlayer = gameState.CurrentState.state["game"].First().Get<Row>("currentPlayer");
			var streetName = (string)currentPlayer.Get<Row>("street").Get<HardCore.Blackboard.Text>("name");
			var playerMoveRange = Precinct.Helpers.GetRange(gameState.CurrentState);
			var possibleDestinations = Precinct.Helpers.PossibleMoveDestinations(gameState.CurrentState, streetName, playerMoveRange);

			foreach (var street in possibleDestinations)
			{
				if (street == streetName)
				{
					gameState.SetCommand("MOVE\\" + street);
				}
			}
			gameState.AddPendingCommand("PHASE", "PREPARE_INVESTIGATE" + "\\" + cachedName);
		}
	}

	public void OnInvestigateButtonClicked()
	{
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;

		string prepareInvestigateCommand = "PREPARE_INVESTIGATE" + "\\" + cachedName;

		// The command is sent and the popup closed only after the rules engine approves it.
		if (gameplayScreen.PleaseMayI(prepareInvestigateCommand))
		{
			gameState.SetCommand(prepareInvestigateCommand);
			UI.Instance.GameplayScreen.DetailPopupHandler.DismissCurrentPopup();
		}
	}

	public void OnCloseButtonClicked()
	{
		UI.Instance.GameplayScreen.DetailPopupHandler.DismissCurrentPopup();
	}

	private void RefreshActionButtons(GameState gameState)
	{
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;
		// Either button may be left unassigned in the inspector, so each one is null-checked
		// before it is toggled.
		if (investigateButton != null)
		{
			bool investigationCardAvailable = gameplayScreen.PleaseMayI("PREPARE_INVESTIGATE\\" + cachedName, gameState);
			investigateButton.SetActive(investigationCardAvailable);
		}
		if (endMoveAndInvestigateButton != null)
		{
			endMoveAndInvestigateButton.SetActive(false);
			bool investigationCardAvailableAfterMove = gameplayScreen.PleaseMayI("MOVEMENT_PHASE_TEST_PREPARE_INVESTIGATE\\" + cachedName);
			endMoveAndInvestigateButton.SetActive(investigationCardAvailableAfterMove);
		}
	}
}
