/*
 * Shows an incident card with up to two actions: handle it now, or end movement and then handle
 * it. RefreshActionButtons probes the rules engine with a fixed set of special-bust and car-theft
 * commands and caches the first ones it permits. The click handlers later check and send exactly
 * those cached strings. The command a button sends depends only on what the current game state
 * permits, not on the card's contents.
 */
using UnityEngine;
using HardCore.Blackboard;
using GaldaTec.RulesEngine;
using System.Linq;

public class IncidentDetailPopup : MonoBehaviour
{
	[SerializeField]
	private EventCardIncidentWidget detailWidget;

	[SerializeField]
	private GameObject handleButton;

	[SerializeField]
	private GameObject endMoveAndHandleButton;

	/// <summary>
	/// Command sent by the handle button, and also queued after an end-move. The end-move checks
	/// below can overwrite it.
	/// </summary>
	private string cachedHandleCommand;
	private string cachedEndMoveCommand;

	public void SetInfo(GameState gameState, Row cardInfo, bool showButtons = true)
	{
		detailWidget.SetInfo(cardInfo);
		// Cleared before the refresh, so it stays empty if no handle command is permitted.
		cachedHandleCommand = string.Empty;
		var game = UI.Instance.GameState;
		RefreshActionButtons(game.CurrentState, showButtons);
	}

	public void OnHandleButtonClicked()
	{
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;

		if (gameplayScreen.PleaseMayI(cachedHandleCommand))
		{
			gameState.SetCommand(cachedHandleCommand);
			UI.Instance.GameplayScreen.DetailPopupHandler.DismissCurrentPopup();
		}
	}

	public void OnEndMoveAndHandleButtonClicked()
	{
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;

		if (gameplayScreen.PleaseMayI(cachedEndMoveCommand))
		{
			UI.Instance.GameplayScreen.DetailPopupHandler.DismissCurrentPopup();
			var currentPlayer = gameState.CurrentState.state["game"].First().Get<Row>("currentPlayer");
			var streetName = currentPlayer.Get<Row>("street").Get<Text>("name");
			var playerMoveRange = Precinct.Helpers.GetRange(gameState.CurrentState);
			var possibleDestinations = Precinct.Helpers.PossibleMoveDestinations(gameState.CurrentState, streetName, playerMoveRange);
			foreach (var street in possibleDestinations)
			{
				if (street == streetName)
				{
					gameState.SetCommand("MOVE\\" + street);
				}
			}

			// Queues the cached handle command under PHASE after the move to the current street.
			gameState.AddPendingCommand("PHASE", cachedHandleCommand);
		}
	}

	public void OnCloseButtonClicked()
	{
		UI.Instance.GameplayScreen.DetailPopupHandler.DismissCurrentPopup();
	}

	private void RefreshActionButtons(GameState gameState)
	{
		RefreshActionButtons(gameState, true);
	}

	private void RefreshActionButtons(GameState gameState, bool showButtons)
	{
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;

		string[] possibleCommands = new string[] {
			"BUST_SPECIAL_RIOT",
			"BUST_SPECIAL_AMOK",
			"BUST_SPECIAL_JAILBREAK",
			"PREPARE_HANDLE_CAR_THEFT"
		};
		handleButton.SetActive(false);
		// Checked in array order, stopping at the first permitted command, so riot wins over amok,
		// jailbreak and car theft when several are allowed.
		for (int i = 0; i < possibleCommands.Length; i++)
		{
			var command = possibleCommands[i];
			if (gameplayScreen.PleaseMayI(command, gameState))
			{
				handleButton.SetActive(true);
				cachedHandleCommand = command;
				break;
			}
		}

		endMoveAndHandleButton.SetActive(false);
		// Car theft is tried first here, unlike in the loop above. A match also replaces
		// cachedHandleCommand, so the later pending command matches the end-move test that passed.
		if (gameplayScreen.PleaseMayI("MOVEMENT_PHASE_TEST_PREPARE_HANDLE_CAR_THEFT", gameState))
		{
			cachedEndMoveCommand = "MOVEMENT_PHASE_TEST_PREPARE_HANDLE_CAR_THEFT";
			cachedHandleCommand = "PREPARE_HANDLE_CAR_THEFT";
			endMoveAndHandleButton.SetActive(true);
		}
		else if (gameplayScreen.PleaseMayI("MOVEMENT_PHASE_TEST_BUST_SPECIAL_RIOT", gameState))
		{
			cachedEndMoveCommand = "MOVEMENT_PHASE_TEST_BUST_SPECIAL_RIOT";
			cachedHandleCommand = "BUST_SPECIAL_RIOT";
			endMoveAndHandleButton.SetActive(true);
		}
		else if (gameplayScreen.PleaseMayI("MOVEMENT_PHASE_TEST_BUST_SPECIAL_AMOK", gameState))
		{
			cachedEndMoveCommand = "MOVEMENT_PHASE_TEST_BUST_SPECIAL_AMOK";
			cachedHandleCommand = "BUST_SPECIAL_AMOK";
			endMoveAndHandleButton.SetActive(true);
		}
		else if (gameplayScreen.PleaseMayI("MOVEMENT_PHASE_TEST_BUST_SPECIAL_JAILBREAK", gameState))
		{
			cachedEndMoveCommand = "MOVEMENT_PHASE_TEST_BUST_SPECIAL_JAILBREAK";
			cachedHandleCommand = "BUST_SPECIAL_JAILBREAK";
			endMoveAndHandleButton.SetActive(true);
		}
	}
}
