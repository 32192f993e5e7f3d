/*
 * Shows the current player's portrait in a two-choice dialog opened at the drawn event card
 * position. The left button sends OVERBURDENED_CHOICE_OFFICERS and the right sends
 * OVERBURDENED_CHOICE_PUNKS, and the dialog dismisses itself once the game moves on.
 */
using HardCore.Blackboard;
using GaldaTec.RulesEngine;
using UnityEngine;
using UnityEngine.UI;
using Text = HardCore.Blackboard.Text;

public class OverburdenedDialog : AbstractModalDialog
{
    #region Inspector Assigned

    [SerializeField]
    private Image characterPortraitImage = null;
    #endregion

    #region Overrides
    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
        // Assumes the game row holds a currentPlayer with a police row whose id names a character
        // card.
        var currentPlayer = state.state["game"].First().Get<Row>("currentPlayer");
        string id = (string)currentPlayer.Get<Row>("police").Get<Text>("id");
        characterPortraitImage.sprite = UI.Instance.Assets.GetCharacterCard(id).portraitSprite;
        Open(UI.Instance.DrawnEventCardPosition);
    }

    protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
    {
        switch (tokens[0])
        {
            // Either token ends the choice, so both dismiss through the shared handler.
            case "PHASE":
            case "server_CHECK_FOR_REROLLPUNKS_AIR_SUPPORT":
                UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                break;
        }
    }
    #endregion

    public void OnLeftButtonClicked()
    {
        OnButtonClick("OVERBURDENED_CHOICE_OFFICERS");
    }

    public void OnRightButtonClicked()
    {
        OnButtonClick("OVERBURDENED_CHOICE_PUNKS");
    }
}
