/*
 * Shows the detail popup for one emergency card and turns clicks into rules-engine commands keyed
 * by that card's index. SetInfo must run first: it fills the widget, caches the index, decides
 * which action buttons are visible and sets the urgent marker. Each click handler rebuilds its
 * command from the cached index and asks GameplayScreen.PleaseMayI whether it is allowed. Only if
 * it is does the handler send the command and dismiss the popup.
 */
using System.Linq;
using UnityEngine;
using HardCore.Blackboard;
using GaldaTec.RulesEngine;

public class EmergencyDetailPopup : MonoBehaviour
{
	[SerializeField]
	private EventCardEmergencyWidget detailWidget;

	[SerializeField]
	private GameObject handleButton;

	[SerializeField]
	private GameObject endMoveAndHandleButton;

	[SerializeField]
	private GameObject connectedButton;

	[SerializeField]
	private GameObject urgentObject;

	/// <summary>
	/// Card index captured in SetInfo; every command string in this class is built from it, so the
	/// handlers act on whichever card was shown last.
	/// </summary>
	private int cachedCardIndex;

	public void SetInfo(GameState state, Row cardInfo, bool showButtons = true)
	{
		detailWidget.SetInfo(state, cardInfo, true);

		// The Number is cast to float and then truncated to int, so a stored 4.0 gives 4. This
		// must come before RefreshActionButtons, which builds its permission checks from the
		// index.
		cachedCardIndex = (int)(float)cardInfo.Get<Number>("index");
		RefreshActionButtons(state, showButtons);

		Row urgentRow = null;
		// Looks for the current emergency whose card has the same index. If none matches,
		// urgentObject keeps whatever active state it already had.
		foreach (var row in state.state["currentEmergencies"].Get())
		{
			var card = row.Get<Row>("card");
			if ((int)(float)card.Get<Number>("index") == (int)(float)cardInfo.Get<Number>("index"))
			{
				urgentRow = row;
				break;
			}
		}
		if (urgentRow != null)
		{
			urgentObject.SetActive((bool)urgentRow.Get<Bool>("urgent"));
		}
	}

	public void OnEndMoveAndHandleButtonClicked()
	{
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;

		string prepareEmergencyCommand = "MOVEMENT_PHASE_TEST_PREPARE_EMERGENCY\\" + cachedCardIndex;

		// When allowed, issues a MOVE to the player's own street, but only if that street is among
		// the reachable destinations. It then registers PREPARE_EMERGENCY for this card as a
		// pending command under the PHASE key.
		if (gameplayScreen.PleaseMayI(prepareEmergencyCommand))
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
			gameState.AddPendingCommand("PHASE", "PREPARE_EMERGENCY" + "\\" + cachedCardIndex);
		}
	}


	public void OnHandleButtonClicked()
	{
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;

		string prepareEmergencyCommand = "PREPARE_EMERGENCY" + "\\" + cachedCardIndex;

		if (gameplayScreen.PleaseMayI(prepareEmergencyCommand))
		{
			gameState.SetCommand(prepareEmergencyCommand);
			UI.Instance.GameplayScreen.DetailPopupHandler.DismissCurrentPopup();
		}
	}


	public void OnConnectedButtonClicked()
	{
		UnityGameState gameState = UI.Instance.GameState;
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;

		string connectedCommand = "CONNECTED" + "\\" + cachedCardIndex;

		if (gameplayScreen.PleaseMayI(connectedCommand))
		{
			gameState.SetCommand(connectedCommand);
			UI.Instance.GameplayScreen.DetailPopupHandler.DismissCurrentPopup();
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
		endMoveAndHandleButton.SetActive(false);

		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;

		// Each button is shown only if showButtons is true and the rules engine would accept that
		// command for this card in the given state.
		handleButton.SetActive(showButtons && gameplayScreen.PleaseMayI("PREPARE_EMERGENCY\\" + cachedCardIndex, gameState));
		endMoveAndHandleButton.SetActive(showButtons && gameplayScreen.PleaseMayI("MOVEMENT_PHASE_TEST_PREPARE_EMERGENCY\\" + cachedCardIndex, gameState));
		connectedButton.SetActive(showButtons && gameplayScreen.PleaseMayI("CONNECTED\\" + cachedCardIndex, gameState));
	}
}
