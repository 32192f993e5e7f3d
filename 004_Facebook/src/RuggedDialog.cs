/*
 * Shows the current player's portrait in a choice that opens from that player's portrait on the
 * gameplay screen. The buttons send the avoid-hospital or go-to-hospital choice through
 * OnButtonClick, and any phase event closes the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;
using GaldaTec.RulesEngine;


public class RuggedDialog : AbstractModalDialog
{
    #region Serialized Fields

    [SerializeField] private Image characterPortraitImage;

    #endregion

    #region AbstractDialog Implementation

    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
        Row currentPlayer = state.state["game"].First().Get<Row>("currentPlayer");
        // The police id picks both the portrait sprite and the screen position the dialog opens
        // from.
        string playerID = currentPlayer.Get<Row>("police").Get<Text>("id");
        characterPortraitImage.sprite = UI.Instance.Assets.GetCharacterCard(playerID).portraitSprite;

        Vector2 portraitPosition = UI.Instance.GameplayScreen.GetPlayerPortraitPosition(playerID);
        Open(portraitPosition);
    }

    protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
    {
        switch (tokens[0])
        {
            case "PHASE":

                UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                break;
        }
    }

    #endregion

    #region Unity Button Callbacks

    public void OnLeftButtonClicked()
    {
        OnButtonClick("CHOICE_RUGGED_AVOIDHOSPITAL");
    }

    public void OnRightButtonClicked()
    {
        OnButtonClick("CHOICE_RUGGED_GOTOHOSPITAL");
    }

    #endregion
}
