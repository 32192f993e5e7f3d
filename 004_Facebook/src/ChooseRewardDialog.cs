/*
 * Builds a modal that offers the current player a choice between two rewards. It reads the
 * player's police character id and the two reward keys from the first "game" row, creates one
 * reward widget per side from the shared prefab, and docks each widget under its side's parent. A
 * "clue" reward is greyed out and its button disabled when all four clue decks are empty; any
 * other reward is marked available. Clicks send CHOOSE_REWARD_A or CHOOSE_REWARD_B through the
 * base class, and a PHASE event closes the dialog.
 */
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class ChooseRewardDialog : AbstractModalDialog
{
    [SerializeField] private Image characterPortraitImage;
    [SerializeField] private RectTransform leftParent;
    [SerializeField] private Button leftButton;
    [SerializeField] private RectTransform rightParent;
    [SerializeField] private Button rightButton;
    [SerializeField] private GameObject rewardChoicePrefab;
	
	protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
	{
        // Only the first row of the "game" table is read, here and in the deck counts below.
        var currentPlayer = state.state["game"].First().Get<Row>("currentPlayer");
	    var id = (string)currentPlayer.Get<Row>("police").Get<Text>("id");
	    characterPortraitImage.sprite = UI.Instance.Assets.GetCharacterCard(id).portraitSprite;
	    var rewardLeft = (string)state.state["game"].First().Get<Text>("chooseReward_A");
	    var rewardRight = (string)state.state["game"].First().Get<Text>("chooseReward_B");
        var leftReward = Instantiate(rewardChoicePrefab);
        var rightReward = Instantiate(rewardChoicePrefab);
        var leftRewardWidget = leftReward.GetComponent<ModalRewardChoice>();
        var rightRewardWidget = rightReward.GetComponent<ModalRewardChoice>();
	    var leftRewardInfo = UI.Instance.Assets.GetRewardChoice(rewardLeft);
        var rightRewardInfo = UI.Instance.Assets.GetRewardChoice(rewardRight);
        leftRewardWidget.SetInfo(leftRewardInfo);
        rightRewardWidget.SetInfo(rightRewardInfo);
        // The widgets are created unparented, so docking them is what places them in the left and
        // right slots.
        AnchorObject(leftReward.GetComponent<RectTransform>(), leftParent);
        AnchorObject(rightReward.GetComponent<RectTransform>(), rightParent);

        // Hide rewards if necessary
	    if (rewardLeft == "clue")    HideRewardIfNecessary(state, leftRewardWidget, leftButton);
	    else                         leftRewardWidget.SetUnavailable(false);
	    // Only a "clue" reward depends on the deck counts; any other key is set available
	    // explicitly.
	    if (rewardRight == "clue")    HideRewardIfNecessary(state, rightRewardWidget, rightButton);
	    else                          rightRewardWidget.SetUnavailable(false);

        // The dialog opens from the current player's portrait.
        var openLocation = UI.Instance.GameplayScreen.GetPlayerPortraitPosition(id);
        Open(openLocation);
    }

	protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
	{
	    var command = tokens[0];

	    switch (command)
	    {
            case "PHASE":
                UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                break;
	    }
	}

    public void OnLeftButtonClicked()
    {
        OnButtonClick("CHOOSE_REWARD_A");
    }

    public void OnRightButtonClicked()
    {
        OnButtonClick("CHOOSE_REWARD_B");
    }

    /// <summary>
    /// Pivot and anchors go to top-centre (0.5, 1) before reparenting, and SetParent with false
    /// keeps the local layout rather than the world position. A zero anchoredPosition then pins the
    /// widget's top edge to the parent's top centre.
    /// </summary>
    private void AnchorObject(RectTransform child, RectTransform parent)
    {
        child.pivot = new Vector2(0.5f, 1.0f);
        child.anchorMin = new Vector2(0.5f, 1.0f);
        child.anchorMax = new Vector2(0.5f, 1.0f);
        child.SetParent(parent, false);
        child.anchoredPosition = Vector2.zero;
    }

    private void HideRewardIfNecessary(GameState state, ModalRewardChoice reward, Button button)
    {
        if (ShouldHide(state))
        {
            reward.SetUnavailable(true);
            button.interactable = false;
        }
    }

    /// <summary>
    /// True only when every one of the weapon, witness, crimescene and morgue counts is zero or
    /// below. For example, counts 0, 0, 0, 1 return false, so the clue choice stays available.
    /// </summary>
    private bool ShouldHide(GameState state)
    {
        return (GetDeckCount(state, "weapon") <= 0 && GetDeckCount(state, "witness") <= 0 &&
                GetDeckCount(state, "crimescene") <= 0 && GetDeckCount(state, "morgue") <= 0);
    }

    private int GetDeckCount(GameState state, string target)
    {
        // Builds keys such as "clue_weaponDeckSize" and truncates the Number to int.
        return (int) state.state["game"].First().Get<Number>("clue_" + target + "DeckSize");
    }
}
