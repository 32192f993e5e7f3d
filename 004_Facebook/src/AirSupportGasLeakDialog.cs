/*
 * Runs the gas-leak air-support dialog, which opens over the Office Tower location. Dropping a
 * police card attaches it and requests AIR_SUPPORT_STOP_EXPLOSION with the card's index, while
 * removing it returns the card to the hand and disables Confirm. Permission checks go through MayI
 * with the state captured in OnCreate, so OnCreate must run before any card or button handler. The
 * draw-event server message and both gas outcome events dismiss the dialog.
 */
using GaldaTec.RulesEngine;
using UnityEngine;
using UnityEngine.UI;

public class AirSupportGasLeakDialog : AbstractAirSupportDialog
{
	[SerializeField] private Button confirmButton;
	
	/// <summary>
	/// Stored by OnCreate and passed to every MayI check in this class.
	/// </summary>
	private GameState state;
	
	protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
	{
		this.state = state;

		UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForAirSupport();
		
		confirmButton.interactable = false;

		// Projects the tower's world position to screen space and then into the UI's local
		// rectangle, so the dialog opens beside the tower; the null camera treats the rectangle as
		// an overlay canvas.
		Vector3 world = UI.Instance.GameState.LocationManager["Office Tower"].transform.position;
		Vector2 screen = Camera.main.WorldToScreenPoint(world);
		
		Vector2 position;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(UI.Instance.RectTransform, screen, null, out position);
		Open(position);
	}
	
	public override void OnCardDropped(PlayerPoliceCard card)
	{
		cachedCard = card;
		cachedCard.AttachToAirSupport(dropTarget.RectTransform);

		var gameState = UI.Instance.GameState;
		var gameScreen = UI.Instance.GameplayScreen;
		
		var index = cachedCard ? (int)cachedCard.CardInfo.Get<HardCore.Blackboard.Number>("index") : -1;
		var deckCommand = "AIR_SUPPORT_STOP_EXPLOSION\\" + index;

		// The check passes "A", the local team, the command and the stored state, rather than
		// calling the screen's single-argument PleaseMayI.
		if (gameScreen.MayI.PleaseMayI("A", gameScreen.MyTeam, deckCommand, state))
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

	protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
	{
		switch (tokens[0])
		{
			case "server_SECOND_HALF_OF_DRAW_EVENT":
				// Only the draw-event server message discards the card and closes hands; the two
				// gas outcomes just dismiss the dialog.
				UI.Instance.GameplayScreen.AllPlayersWidget.Discard(cachedCard);
				UI.Instance.GameplayScreen.AllPlayersWidget.CloseAllHands();
				UI.Instance.GameplayScreen.AirSupportDialogHandler.DismissCurrentDialog();
				break;
			
			case "GAS_DID_NOT_EXPLODE":
				UI.Instance.GameplayScreen.AirSupportDialogHandler.DismissCurrentDialog();
				break;
			
			case "GAS_EXPLODED":
				UI.Instance.GameplayScreen.AirSupportDialogHandler.DismissCurrentDialog();
				break;
		}
	}
	
	public void Cancel()
	{
		var gameState = UI.Instance.GameState;
		var gameScreen = UI.Instance.GameplayScreen;

		var deckCommand = "AIR_SUPPORT_DONT_STOP_EXPLOSION";

		if (gameScreen.MayI.PleaseMayI("A", gameScreen.MyTeam, deckCommand, state))
		{
			gameState.SetCommand(deckCommand);
		}
	}

	public void Confirm()
	{
		var gameState = UI.Instance.GameState;
		var gameScreen = UI.Instance.GameplayScreen;
		
		var index = cachedCard ? (int)cachedCard.CardInfo.Get<HardCore.Blackboard.Number>("index") : -1;
		var deckCommand = "AIR_SUPPORT_STOP_EXPLOSION\\" + index;

		if (gameScreen.MayI.PleaseMayI("A", gameScreen.MyTeam, deckCommand, state))
		{
			gameState.SetCommand(deckCommand);
		}
	}
}
