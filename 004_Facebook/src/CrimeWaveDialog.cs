/*
 * Opens from the drawn event card's position and stays open through INCREASE_CRIME, closing on
 * server_TEST_FOR_GANGS.
 */
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using UnityEngine;

public class CrimeWaveDialog : AbstractModalDialog
{
	protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
	{
		Open(UI.Instance.DrawnEventCardPosition);
	}

	protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
	{
		var command = tokens[0];

		switch (command)
		{
			// Matched on purpose with no action, so the dialog stays open.
			case "INCREASE_CRIME":
				break;

			case "server_TEST_FOR_GANGS":
                UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                break;
		}
	}
}
