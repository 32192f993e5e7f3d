/*
 * Shows or hides the turn-phase buttons based on the game's current phase and on which commands
 * the gameplay screen allows, and turns button clicks into game commands. Create reads the phase
 * from the first row of the "game" query, sets each button's visibility, then starts or resets a
 * scale tween on the end-action button. Most click handlers check PleaseMayI before calling
 * SetCommand, so only allowed commands are sent. The two upgrade handlers open modal dialogs
 * instead of sending a command.
 */
using System.Collections.Generic;
using UnityEngine;

using HardCore.Blackboard;
using GaldaTec.RulesEngine;
using Precinct;

public class PhaseButtonsWidget : MonoBehaviour {

	[SerializeField] private GameObject endMovementButton = null;
	[SerializeField] private GameObject endActionButton = null;
	[SerializeField] private GameObject changeCarButton = null;
	[SerializeField] private GameObject drawExtraCardButton = null;
	[SerializeField] private GameObject upgradeStatButton = null;
	[SerializeField] private GameObject upgradeKinneyButton = null;

	/// <summary>
	/// Looked up on the first Create call and reused after that.
	/// </summary>
	private RectTweenScale endActionTween = null;

	public void Create(GameState state) {
		GameplayScreen gs = UI.Instance.GameplayScreen;
		int currentPlayerTeam = gs.CurrentPlayerTeam;

		bool enableEndTurn = false;
		bool enableEndAction = false;
		bool enableChangeCar = false;
		bool enableDrawExtraCard = false;
		bool enableUpgradeStat = false;
		bool enableUpgradeKinney = false;

		// Any phase other than "move" or "action" leaves all six flags false, so every button is
		// hidden.
		string phase = ((Query)state.state["game"]).First().Get<Text>("phase");
		switch (phase) {
			case "move":
				// Shown on the current player's turn, or whenever MyTeam is Team.None.
				enableEndTurn = currentPlayerTeam == gs.MyTeam || gs.MyTeam == (int)Precinct.Team.None;
				enableChangeCar = gs.PleaseMayI("CHANGECAR");
				enableUpgradeKinney = gs.PleaseMayI("TRANSFER\\DONUT+POLICE") || gs.PleaseMayI("TRANSFER\\4POLICE");
				break;

			case "action":
				enableEndTurn = false;
				enableEndAction = gs.PleaseMayI("END_ACTION");
				enableChangeCar = gs.PleaseMayI("CHANGECAR");
				enableDrawExtraCard = gs.PleaseMayI("DRAW_EXTRA_CARD");
				enableUpgradeStat = gs.PleaseMayI("UPGRADECOP\\speed")
						       || gs.PleaseMayI("UPGRADECOP\\investigation")
						       || gs.PleaseMayI("UPGRADECOP\\arrest")
						       || gs.PleaseMayI("UPGRADECOP\\emergency");
				break;

			default:
				break;
		}

		endMovementButton.SetActive(enableEndTurn);
		endActionButton.SetActive(enableEndAction);
		changeCarButton.SetActive(enableChangeCar);
		drawExtraCardButton.SetActive(enableDrawExtraCard);
		upgradeStatButton.SetActive(enableUpgradeStat);
		upgradeKinneyButton.SetActive(enableUpgradeKinney);

		endActionTween = endActionTween ?? endActionButton.GetComponent<RectTweenScale>();
		Row game = ((Query)state.state["game"]).First();
		Row currentPlayer = game.Get<Row>("currentPlayer");

		// The tween runs only in the action phase once the current player has a chosenAction other
		// than "none". The enabled check stops it from restarting on every refresh.
		if ((Value)game.Get<Text>("phase") == "action"
				&& (Value)currentPlayer.Get<Text>("chosenAction") != "none") {
			if (!endActionTween.enabled) {
				endActionTween.ResetAndPlay(true);
			}
		} else {
			// Sampling back to time 0 returns the button to its starting scale. Disabling it lets
			// the next qualifying refresh replay the tween.
			if (endActionTween.NormalizedTime != 0f) {
				endActionTween.Sample(0f);
			}
			endActionTween.enabled = false;
		}
	}

	public void OnEndMoveClicked() {
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;

		// Ending movement is sent as a MOVE to the player's current street. That happens only if
		// the street appears among the possible destinations for the current range; otherwise
		// nothing is sent.
		Row me = ((Query)gameState.CurrentState.state["game"]).First().Get<Row>("currentPlayer");
		string street = me.Get<Row>("street").Get<Text>("name");
		int range = Helpers.GetRange(gameState.CurrentState);
		List<string> streets = Helpers.PossibleMoveDestinations(gameState.CurrentState, street, range);
		foreach (string s in streets) {
			if (s == street) {
				string command = "MOVE\\" + s;
				if (gameplayScreen.PleaseMayI(command)) {
					gameState.SetCommand(command);
				}
				// Stops after the first match, whether or not the command was allowed.
				break;
			}
		}
	}

	public void OnEndActionClicked() {
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;

		string command = "END_ACTION";
		if (gameplayScreen.PleaseMayI(command)) {
			gameState.SetCommand(command);
		}
	}

	public void OnChangeCarClicked() {
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;

		string command = "CHANGECAR";
		if (gameplayScreen.PleaseMayI(command)) {
			gameState.SetCommand(command);
		}
	}

	public void OnDrawExtraCardClicked() {
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;

		string command = "DRAW_EXTRA_CARD";
		if (gameplayScreen.PleaseMayI(command)) {
			gameState.SetCommand(command);
		}
	}

	public void OnUpgradeStatClicked() {
		// Sends no command here; the dialog handles choosing the stat.
		UI.Instance.GameplayScreen.ModalDialogHandler.ShowUpgradeCopStatDialog();
	}

	public void OnUpgradeKinneyClicked() {
		UI.Instance.GameplayScreen.ModalDialogHandler.ShowUpgradeKinneyDialog();
	}
}
