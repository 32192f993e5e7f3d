/*
 * Shows a car theft modal over the vehicle that holds "Car Theft", where the player either
 * discards a police card or cancels. Each action sends its command only if PleaseMayI allows it. A
 * PHASE event closes all hands and dismisses the dialog. The highlight methods toggle an optional
 * highlight object while a card is dragged.
 */
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using UnityEngine;

public class CarTheftModalDialog : AbstractModalDialog, IDragHighlightable
{
	[SerializeField] GameObject highlight;

	protected override void OnCreate( GameState state, int myTeam, int currentTeam, bool online )
	{
		// Refreshes the players' card highlights for this choice before the dialog opens.
		UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForCarTheft();

		string carTheftVehicle = UI.Instance.GameState.FindVehicle( state.state, "Car Theft" );
		Vector3 worldPos = UI.Instance.GameState.LocationManager[ carTheftVehicle ].transform.position;
		// The world position goes to screen space through the main camera, then to the UI's local
		// space. The null camera suits a screen-space overlay canvas.
		Vector2 screenPos = Camera.main.WorldToScreenPoint( worldPos );
		Vector2 canvasPos = Vector2.zero;
		RectTransformUtility.ScreenPointToLocalPointInRectangle( UI.Instance.RectTransform, screenPos, null, out canvasPos );

		Open( canvasPos );
	}

	protected override void OnProcessEvent( string[] tokens, GameState endState, int myTeam, int currentTeam, bool online )
	{
		switch ( tokens[ 0 ] )
		{
			case "PHASE":
				UI.Instance.GameplayScreen.AllPlayersWidget.CloseAllHands();
				UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
				break;
		}
	}

	public void Cancel()
	{
		UnityGameState US = UI.Instance.GameState;
		GameplayScreen GU = UI.Instance.GameplayScreen;

		string command = "CANCEL_HANDLE_CAR_THEFT";
		if ( GU.PleaseMayI( command ) )
			US.SetCommand( command );
	}

	public void DiscardCard(PlayerPoliceCard card)
	{
		UnityGameState US = UI.Instance.GameState;
		GameplayScreen GU = UI.Instance.GameplayScreen;

		int index = (int)(float)card.CardInfo.Get<Number>( "index" );

		// The card's index goes into the command, so card 3 gives HANDLE_CAR_THEFT\3.
		string command = "HANDLE_CAR_THEFT\\" + index;
		if ( GU.PleaseMayI( command ) )
		{
			// The card is discarded in the widget only after permission is granted, and then the
			// command is sent.
			UI.Instance.GameplayScreen.AllPlayersWidget.Discard( card );
			US.SetCommand( command );
		}
	}

	public void ActivateHighlight()
	{
		if ( highlight != null )
		{
			highlight.SetActive( true );
		}
	}

	public void DeactivateHighlight()
	{
		if ( highlight != null )
		{
			highlight.SetActive( false );
		}
	}
}
