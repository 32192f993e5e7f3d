/*
 * Runs the emergency air-support dialog. Dropping a police card onto the target attaches the card
 * and at once requests the AIR_SUPPORT_EMERGENCY command with that card's index, while removing
 * the card sends it back to the hand. Cancel sends the decline command and Confirm resends the
 * play command, each only when PleaseMayI allows it. Server emergency events discard the card,
 * close all hands and dismiss the dialog.
 */
using GaldaTec.RulesEngine;
using UnityEngine;
using UnityEngine.UI;

public class AirSupportEmergencyDialog : AbstractAirSupportDialog
{
	[SerializeField] private Button confirmButton;
	
	protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
	{
		UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForAirSupport();
		UI.Instance.GameplayScreen.MainDialogHandler.BuildEmergencyScreenIfNecessary(state);
		
		// Confirm stays disabled until a card is dropped, and OnCardRemoved disables it again.
		confirmButton.interactable = false;
		
		Open(UI.Instance.DrawnPoliceCardPosition);
	}

	public override void OnCardDropped(PlayerPoliceCard card)
	{
		cachedCard = card;
		cachedCard.AttachToAirSupport(dropTarget.RectTransform);

		var gameState = UI.Instance.GameState;
		var gameScreen = UI.Instance.GameplayScreen;

		// The command carries the card's blackboard index after a backslash, so index 3 gives
		// AIR_SUPPORT_EMERGENCY\3, and -1 is used if no card is cached.
		var index = cachedCard ? (int)cachedCard.CardInfo.Get<HardCore.Blackboard.Number>("index") : -1;
		var deckCommand = "AIR_SUPPORT_EMERGENCY\\" + index;

		if (gameScreen.PleaseMayI(deckCommand))
		{
			AudioController.Play("Air_Support");
			gameState.SetCommand(deckCommand);
		}
		
		confirmButton.interactable = true;
	}

	public override void OnCardRemoved(PlayerPoliceCard card) 
	{
		cachedCard = null;
		dropTarget.NullifyCard();
		UI.Instance.GameplayScreen.AllPlayersWidget.ReturnCardToHand(card);
		UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForAirSupport();
		confirmButton.interactable = false;
	}

	protected override void OnProcessEvent(string[] tokens, GameState state, int myTeam, int currentTeam, bool online)
	{
		switch (tokens[0])
		{
			case "server_SECOND_HALF_OF_EMERGENCY":
			case "server_CHECK_FOR_EMERGENCY_AIR_SUPPORT":
				// Both server events end the dialog: the cached card is discarded, all hands close
				// and the handler dismisses this dialog.
				UI.Instance.GameplayScreen.AllPlayersWidget.Discard(cachedCard);
				UI.Instance.GameplayScreen.AllPlayersWidget.CloseAllHands();
				UI.Instance.GameplayScreen.AirSupportDialogHandler.DismissCurrentDialog();
				break;
			
			// Die-roll and outcome events are only logged here.
			case "DIE_ROLL":
				Debug.Log("show die roll: " + tokens[1]);
				break;
			
			case "EMERGENCY_SUCCESS":
				Debug.Log("show emergency success");
				break;
			
			case "EMERGENCY_FAIL":
				Debug.Log("show emergency failure");
				break;
		}
	}
	
	public void Cancel()
	{
		var gameState = UI.Instance.GameState;
		var gameScreen = UI.Instance.GameplayScreen;

		var deckCommand = "DONT_AIR_SUPPORT_EMERGENCY";

		if (gameScreen.PleaseMayI(deckCommand))
		{
			gameState.SetCommand(deckCommand);
		}
	}

	public void Confirm()
	{
		var gameState = UI.Instance.GameState;
		var gameScreen = UI.Instance.GameplayScreen;
		
		// Builds the same command as OnCardDropped, so confirming resends it with the cached
		// card's index.
		var index = cachedCard ? (int)cachedCard.CardInfo.Get<HardCore.Blackboard.Number>("index") : -1;
		var deckCommand = "AIR_SUPPORT_EMERGENCY\\" + index;

		if (gameScreen.PleaseMayI(deckCommand))
		{
			gameState.SetCommand(deckCommand);
		}
	}
}
