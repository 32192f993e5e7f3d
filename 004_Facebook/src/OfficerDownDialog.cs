/*
 * Opens at the drawn event card position and logs officer moves, officer downs and the police-draw
 * block. It dismisses itself on server_TEST_FOR_GANGS.
 */
using UnityEngine;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;

public class OfficerDownDialog : AbstractModalDialog
{
	protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
	{
		Open(UI.Instance.DrawnEventCardPosition);
	}

	protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
    {
        // tokens[0] is the event name. tokens[1] and tokens[2] are read only by the logging cases.
        switch (tokens[0])
        {
            case "MOVE_OFFICER":
                Debug.Log("move officer " + tokens[1] + " to " + tokens[2]);
                break;
            case "OFFICER_DOWN":
                Debug.Log("officer down: " + tokens[1]);
                break;
            case "SPECIAL_PREVENT_POLICE_DRAW":
                Debug.Log("don't allow police cards to be drawn");
                break;
            case "server_TEST_FOR_GANGS":
                UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                break;
        }
	}
}
