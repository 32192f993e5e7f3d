/*
 * Drives a modal that makes the current player discard cards from hand until the game's discard
 * count reaches zero. OnCreate picks a description from the game's phase, refreshes the count and
 * hand highlights through RebuildState, and then opens the dialog at the current player's
 * portrait. Each processed event schedules the same rebuild two frames later from that event's end
 * state. Once no discards remain, the rebuild closes all hands and dismisses the dialog.
 * DiscardCard turns a chosen card into a move command.
 */
using System.Collections;
using GaldaTec.RulesEngine;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;

public class ForceDiscardDialog : AbstractModalDialog, IDragHighlightable
{
	/// <summary>
	/// FormerlySerializedAs lets values saved under the former field name keep loading into this
	/// field.
	/// </summary>
	[SerializeField, FormerlySerializedAs("titleText")]
	private UnityEngine.UI.Text descriptionText;
	[SerializeField, TextArea]
	private string excessDescription = string.Empty;
	[SerializeField, TextArea]
	private string injuryDescription = string.Empty;
	[SerializeField, TextArea]
	private string ruggedDescription = string.Empty;
	[SerializeField, TextArea]
	private string transferDescription = string.Empty;
	[SerializeField]
	private UnityEngine.UI.Text remainingCardsText;
	[SerializeField]
	private GameObject highlight;

	protected override void OnCreate(
		GameState state, int myTeam, int currentTeam, bool online)
    {
		string phase = (string)state.state["game"].First().Get<Text>("phase");
		// A phase other than these four leaves descriptionText showing whatever text it already
		// had.
		switch (phase)
		{
			case "discardExcess":
				descriptionText.text = excessDescription;
				break;
			case "discardInjury":
				descriptionText.text = injuryDescription;
				break;
			case "discardRugged":
				descriptionText.text = ruggedDescription;
				break;
			case "discardTransfer":
				descriptionText.text = transferDescription;
				break;
		}

		// update display
		RebuildState(state);
		Row currentPlayerInfo = state.state["game"].First().Get<Row>("currentPlayer");
		string policeId = (string)currentPlayerInfo.Get<Row>("police").Get<Text>("id");
		Vector2 position = UI.Instance.GameplayScreen.GetPlayerPortraitPosition(policeId);
		Open(position);
	}

	protected override void OnProcessEvent(
		string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
	{
		// This runs for every event whatever its tokens, so each processed event leads to a
		// rebuild from endState.
		StartCoroutine(ProcessEventCoroutine(tokens, endState));
	}

	public void DiscardCard(PlayerPoliceCard card)
	{
		// The index Number is converted to float and truncated to int, so an index of 3 gives the
		// command DISCARD_FROM_HAND\3, since the "\\" literal is a single backslash.
		int cardIndex = (int)(float)card.CardInfo.Get<Number>("index");
		string moveString = "DISCARD_FROM_HAND\\" + cardIndex;
		GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;
		UnityGameState gameState = UI.Instance.GameState;
		if (gameplayScreen.PleaseMayI(moveString))
		{
			// The card is passed to the widget's Discard only when PleaseMayI allows the move, and
			// this happens before the command is set.
			UI.Instance.GameplayScreen.AllPlayersWidget.Discard(card);
			gameState.SetCommand(moveString);
		}
	}

	public void ActivateHighlight()
	{
		// Unity's null check also skips a highlight object that has been destroyed.
		if (highlight)
			highlight.SetActive(true);
	}

	public void DeactivateHighlight()
	{
		if (highlight)
			highlight.SetActive(false);
	}

	private void RebuildState(GameState state)
	{
		int discardsRemaining = (int)(float)state.state["game"].First().Get<Number>("discardsRemaining");
		// A count of zero or less takes the else branch, so the dialog closes itself once the last
		// required discard has been processed.
		if (discardsRemaining > 0)
		{
			remainingCardsText.text = discardsRemaining.ToString();
			UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForDiscard();
		}
		else
		{
			UI.Instance.GameplayScreen.AllPlayersWidget.CloseAllHands();
			UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
		}
	}

	private IEnumerator ProcessEventCoroutine(
		string[] tokens, GameState state)
	{
		// wait two frames before rebuilding the highlights
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		RebuildState(state);

		yield break;
	}
}
