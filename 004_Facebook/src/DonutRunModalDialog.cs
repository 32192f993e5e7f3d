/*
 * Lets the current player give out two donuts by dragging them onto drop targets, one target per
 * other player. OnCreate assigns players to targets in list order and hides any spare targets.
 * Update enables Confirm whenever the targets hold at least two donuts in total. Confirm turns the
 * counts into two ALLOCATE_DONUT commands and sends the first; OnProcessEvent sends the second on
 * the first ALLOCATED_DONUT event and closes the dialog on the next one. commandB and processedA
 * carry this sequence between the two methods.
 */
using System.Collections.Generic;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;
using UnityEngine;
using UnityEngine.UI;

public class DonutRunModalDialog : AbstractModalDialog, IDragHighlightable
{
	[SerializeField] private DonutRunDropTarget[] dropTargets;
	[SerializeField] private Button confirmButton;

	private bool processedA;
    private string commandA;
    private string commandB;

    private void Update()
    {
        var donutTotal = 0;
        foreach (var target in dropTargets)
        {
            donutTotal += target.DonutCount;
        }

        confirmButton.interactable = donutTotal >= 2;
    }

    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
	{
		var players = state.state["players"].Get();
		var currentPlayer = state.state["game"].First().Get<Row>("currentPlayer");
		// Removing the current player's row leaves only the other players to receive donuts.
		players.Remove(currentPlayer);

		for (int i = 0; i < dropTargets.Length; i++)
		{
			if (i < players.Count)
			{
				dropTargets[i].SetInfo(players[i]);
			}
			else
			{
				dropTargets[i].gameObject.SetActive(false);
			}
		}

	    confirmButton.interactable = false;

		// Projects the "3 Donut" board location to screen space, then into the UI root rectangle.
		// The null camera is the value RectTransformUtility takes for an overlay canvas.
		var donutTerminatorPosition = UI.Instance.GameState.LocationManager["3 Donut"].transform.position;
		var donutTerminatorCoordinate = (Vector2)Camera.main.WorldToScreenPoint(donutTerminatorPosition);
		var localPoint = Vector2.zero;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(UI.Instance.RectTransform, donutTerminatorCoordinate, null, out localPoint);

		Open(localPoint);
	}

	protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
	{
		var command = tokens[0];

		switch (command)
		{
			case "ALLOCATED_DONUT":
                // The first confirmation triggers the second allocation. The next one means both
                // allocations are done.
                if (!processedA)
                {
                    processedA = true;
                    var gameState = UI.Instance.GameState;
                    gameState.SetCommand(commandB);
                }
                else
                {
				    UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                }
				break;
		}
	}

	public void OnDonutDropped(DonutRunDragDonut donut)
	{
	}

	public void OnDonutRemoved(DonutRunDragDonut donut)
	{
	}

	/// <summary>
	/// Forwards the drag highlight to every drop target.
	/// </summary>
	public void ActivateHighlight()
	{
		foreach (var target in dropTargets)
		{
			target.ActivateHighlight();
		}
	}

	public void DeactivateHighlight()
	{
		foreach (var target in dropTargets)
		{
			target.DeactivateHighlight();
		}
	}

	public void Confirm()
	{
	    var gameState = UI.Instance.GameState;
        var gameplayScreen = UI.Instance.GameplayScreen;
        
        var recipientA = string.Empty;
	    var recipientB = string.Empty;
		// For example, if two targets each hold one donut, the first becomes A and the second
		// becomes B. If one target holds two donuts, that player is both A and B.
		foreach (var target in dropTargets)
		{
			if (target.DonutCount == 2)
			{
                recipientA = (string)target.Player.Get<Text>("playerID");
				recipientB = (string)target.Player.Get<Text>("playerID");
			}
			else if (target.DonutCount == 1)
			{
                if (recipientA == string.Empty)
                {
                    recipientA = (string)target.Player.Get<Text>("playerID");
                }
                else
                {
                    recipientB = (string)target.Player.Get<Text>("playerID");
                }
            }
		}

        commandA = "ALLOCATE_DONUT\\" + recipientA;
        commandB = "ALLOCATE_DONUT\\" + recipientB;

	    // Both permission checks run before anything is sent, and only commandA is sent here.
	    // commandB waits for the ALLOCATED_DONUT event.
	    var didAskA = gameplayScreen.PleaseMayI(commandA);
	    var didAskB = gameplayScreen.PleaseMayI(commandB);

        if (didAskA && didAskB)
        {
            gameState.SetCommand(commandA);              
        }
    }
}
