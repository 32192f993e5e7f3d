/*
 * Opens at the drawn event card position, logs each REMOVE_OFFICER event, and closes on
 * server_TEST_FOR_GANGS.
 */
using UnityEngine;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;

public class OverburdenedRemoveOfficersDialog : AbstractModalDialog
{
	protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
	{
		Open(UI.Instance.DrawnEventCardPosition);
	}

	protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
    {
        switch (tokens[0])
        {
            case "REMOVE_OFFICER":
                Debug.Log("remove officer " + tokens[1]);
                break;
            // Closing here also hides the overburdened buttons on the reserve tokens widget, so
            // the removal step ends together with this dialog.
            case "server_TEST_FOR_GANGS":
                UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                UI.Instance.GameplayScreen.ReserveTokensWidget.HideOverburdenedButtons();
                break;
        }
	}
}
