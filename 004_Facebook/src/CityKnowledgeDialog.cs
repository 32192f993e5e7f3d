/*
 * Shows a modal at the current player's portrait while a city knowledge choice is pending. Cancel
 * declines the reroll with CHOICE_CITYKNOWLEDGE_NOREROLL. The dialog closes when the
 * server_CHECK_FOR_REROLLPUNKS_AIR_SUPPORT event arrives, not when a command is sent.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using HardCore.Blackboard;
using Array = HardCore.Blackboard.Array;
using List = System.Collections.Generic.List<object>;
using GaldaTec.RulesEngine;

public class CityKnowledgeDialog : AbstractModalDialog
{
    protected override void OnCreate( GameState state, int myTeam, int currentTeam, bool online )
    {

        UI.Instance.GameState.NewAirSupportFirstDialog();

        //Player tile position
        Row player = state.state[ "game" ].First( ).Get<Row>( "currentPlayer" );
        // The portrait is found by the id of the current player's police row.
        string id = (string)player.Get<Row>( "police" ).Get<Text>( "id" );
        Vector2 pos = UI.Instance.GameplayScreen.GetPlayerPortraitPosition( id );
        Open( pos );
    }

    protected override void OnProcessEvent( string[] tokens, GameState endState, int myTeam, int currentTeam, bool online )
    {
        switch ( tokens[ 0 ] )
        {
            case "server_CHECK_FOR_REROLLPUNKS_AIR_SUPPORT":
                UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog( );
                break;
        }
    }

    public void Cancel()
    {
        UnityGameState US = UI.Instance.GameState;
        // The choice is recorded in the game state before permission is asked, so it is recorded
        // even if PleaseMayI refuses the command.
        US.CityKnowledgeChoiceMade();

        GameplayScreen GU = UI.Instance.GameplayScreen;

        string command = "CHOICE_CITYKNOWLEDGE_NOREROLL";
        if ( GU.PleaseMayI( command ) )
            US.SetCommand( command );
    }
}
