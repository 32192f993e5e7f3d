/*
 * Shows the current player's portrait and two circumstance cards side by side, with one choice
 * button for each card. OnCreate reads the two card numbers from the game row, instantiates each
 * card's modal prefab under the left or right parent, and opens at the player's portrait. The
 * buttons pass the BURYA or BURYB choice to OnButtonClick, and the dialog dismisses itself on
 * CHOICE_INSIGHTFUL_MADE.
 */
using GaldaTec.RulesEngine;
using UnityEngine;
using UnityEngine.UI;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;

public class InsightfulDialog : AbstractModalDialog
{
	[SerializeField]
    private Image characterPortraitImage;
	[SerializeField]
    private RectTransform leftParent;
	[SerializeField]
    private RectTransform rightParent;

	protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
		// find out who is active
		Row currentPlayerInfo = state.state["game"].First().Get<Row>("currentPlayer");
		string policeId = (string)currentPlayerInfo.Get<Row>("police").Get<Text>("id");
		characterPortraitImage.sprite = UI.Instance.Assets.GetCharacterCard(policeId).portraitSprite;

		// setup circumstance display
		int leftCard = (int)(float)state.state["game"].First().Get<Number>("circumstanceCard_A");
		int rightCard = (int)(float)state.state["game"].First().Get<Number>("circumstanceCard_B");
		UnknownCircumstance circumstanceLeft = UI.Instance.Assets.GetUnknownCircumstance(leftCard);
		UnknownCircumstance circumstanceRight = UI.Instance.Assets.GetUnknownCircumstance(rightCard);
		GameObject circumstanceContainerLeft = GameObject.Instantiate(circumstanceLeft.modalPrefab);
		GameObject circumstanceContainerRight = GameObject.Instantiate(circumstanceRight.modalPrefab);
		AnchorObject(circumstanceContainerLeft.GetComponent<RectTransform>(), leftParent);
		AnchorObject(circumstanceContainerRight.GetComponent<RectTransform>(), rightParent);

		// open the dialog
		Vector2 position = UI.Instance.GameplayScreen.GetPlayerPortraitPosition(policeId);
		Open(position);
	}

	protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
	{
		switch (tokens[0])
		{
			case "CHOICE_INSIGHTFUL_MADE":
				UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
				break;
		}
	}

	public void OnLeftButtonClicked()
	{
		OnButtonClick("CHOICE_INSIGHTFUL_BURYA");
	}

	public void OnRightButtonClicked()
	{
		OnButtonClick("CHOICE_INSIGHTFUL_BURYB");
	}

	/// <summary>
	/// Pins the child's top centre to the parent's top centre by setting the pivot and both anchors
	/// to (0.5, 1) and the offset to zero. SetParent with false keeps the prefab's local layout
	/// instead of converting it from world space.
	/// </summary>
	private void AnchorObject(RectTransform child, RectTransform parent)
    {
        //position the object
        child.pivot = new Vector2(0.5f, 1f);
        child.anchorMin = new Vector2(0.5f, 1f);
        child.anchorMax = new Vector2(0.5f, 1f);
        child.SetParent(parent, false);
        child.anchoredPosition = Vector2.zero;
    }
}
