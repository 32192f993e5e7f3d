/*
 * Shows the current player's portrait in a two-way choice that opens from that player's portrait
 * on the gameplay screen. The left and right buttons send the punks or event choice through
 * OnButtonClick. The dialog closes only when the choice-made event arrives, not on a phase change.
 */
using UnityEngine;
using UnityEngine.UI;

using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;
using GaldaTec.RulesEngine;


public class ResourcefulDialog : AbstractModalDialog
{
    #region Serialized Fields

    [SerializeField] private Image characterPortraitImage;

    #endregion

    #region AbstractDialog Implementation

    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
        Row currentPlayer = state.state["game"].First().Get<Row>("currentPlayer");
        string playerID = currentPlayer.Get<Row>("police").Get<Text>("id");
        characterPortraitImage.sprite = UI.Instance.Assets.GetCharacterCard(playerID).portraitSprite;

        // Opening from this position makes the dialog appear to come out of the player's own
        // portrait.
        Vector2 portraitPosition = UI.Instance.GameplayScreen.GetPlayerPortraitPosition(playerID);
        Open(portraitPosition);
    }

    protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
    {
        switch (tokens[0])
        {
            case "CHOICE_RESOURCEFUL_MADE":

                UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                break;
        }
    }

    #endregion

    #region Unity Button Callbacks

    public void OnLeftButtonClicked()
    {
        OnButtonClick("CHOICE_RESOURCEFUL_PUNKS");
    }

    public void OnRightButtonClicked()
    {
        OnButtonClick("CHOICE_RESOURCEFUL_EVENT");
    }

    #endregion
}
