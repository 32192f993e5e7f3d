/*
 * Shows the current player's portrait and the first two fresh police cards, each built from the
 * card prefab and anchored under the left or right parent. Clicking a side sends DISCARD_FROM_HAND
 * with that card's index, and the dialog dismisses itself on REDUCE_DISCARD_REQUIREMENT.
 * Long-pressing a card finds this dialog through IPoliceCardDialog, which then shows or hides the
 * shared detail view.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;

/// <summary>
/// Custom modal dialog requiring map built from a prefab which uses 2 generic
/// modal policy cards to create map that should have 2 sprites on it.
/// </summary>
public class OrganizedDialog : AbstractModalDialog, IPoliceCardDialog
{
    #region Inspector Assigned

    [SerializeField]
    private Image characterPortraitImage;
    [SerializeField]
    private RectTransform leftParent;
    [SerializeField]
    private RectTransform rightParent;
    [SerializeField]
    private GameObject policeCardPrefab;
    [SerializeField]
    private PoliceCardDetail policeCardDetail;
    #endregion

    private List<Row> freshCards;

    #region Overrides
    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
        // The detail view starts hidden and is shown only while a card is long-pressed.
        policeCardDetail.gameObject.SetActive(false);
        var currentPlayer = state.state["game"].First().Get<Row>("currentPlayer");
        string id = (string)currentPlayer.Get<Row>("police").Get<Text>("id");
        characterPortraitImage.sprite = UI.Instance.Assets.GetCharacterCard(id).portraitSprite;

        // Needs at least two fresh cards, because both the sides and the click handlers read
        // entries 0 and 1.
        freshCards = (List<Row>)state.state["game"].First().Get<Group<Row>>("freshPoliceCards");

        GameObject leftObj = Instantiate(policeCardPrefab);
        GameObject rightObj = Instantiate(policeCardPrefab);

        var leftCard = leftObj.GetComponent<ModalPoliceCard>();
        var rightCard = rightObj.GetComponent<ModalPoliceCard>();

        // SetInfo looks up the portrait, title and icon sprite from the card's type, icon and
        // iconcount fields.
        leftCard.SetInfo(freshCards[0], 0);
        rightCard.SetInfo(freshCards[1], 0);

        AnchorObject(leftObj.GetComponent<RectTransform>(), leftParent);
        AnchorObject(rightObj.GetComponent<RectTransform>(), rightParent);

        // The dialog opens from the current player's portrait on the gameplay screen.
        Vector2 pos = UI.Instance.GameplayScreen.GetPlayerPortraitPosition(id);
        Open(pos);
    }

    protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
    {
        switch (tokens[0])
        {
            case "REDUCE_DISCARD_REQUIREMENT":
                UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                break;
        }
    }
    #endregion

    public void OnLeftButtonClicked()
    {
        // The command carries the card's own index field, not its place in the fresh list. For
        // example, a card whose index is 3 sends DISCARD_FROM_HAND\3.
        OnButtonClick("DISCARD_FROM_HAND\\" + (int)freshCards[0].Get<Number>("index"));
    }

    public void OnRightButtonClicked()
    {
        OnButtonClick("DISCARD_FROM_HAND\\" + (int)freshCards[1].Get<Number>("index"));
    }

    /// <summary>
    /// Shows a view of the card being held for detail purposes.
    /// </summary>
    public void ShowDetail(Row cardInfo)
    {
        policeCardDetail.SetInfo(cardInfo);
        policeCardDetail.gameObject.SetActive(true);
    }

    /// <summary>
    /// Stops showing the view of the card held for detail purposes.
    /// </summary>
    public void HideDetail()
    {
        policeCardDetail.gameObject.SetActive(false);
    }

    #region Private Fields
    /// <summary>
    /// Pins the child's top centre to the parent's top centre with zero offset. Pivot and anchors
    /// are set before reparenting without keeping world position, so the card lands on the parent's
    /// top edge.
    /// </summary>
    private void AnchorObject(RectTransform child, RectTransform parent)
    {
        child.pivot = new Vector2(0.5f, 1.0f);
        child.anchorMin = new Vector2(0.5f, 1.0f);
        child.anchorMax = new Vector2(0.5f, 1.0f);
        child.SetParent(parent, false);
        child.anchoredPosition = Vector2.zero;
    }
    #endregion
}
