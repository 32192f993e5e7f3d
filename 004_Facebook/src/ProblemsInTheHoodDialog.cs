/*
 * Shows the current player's character portrait in a modal choice that opens from the drawn event
 * card's position. The two buttons pass one of two choice commands to the base class's
 * OnButtonClick. The dialog closes itself when any of four listed event tokens arrives.
 */
using UnityEngine;
using UnityEngine.UI;

using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;
using GaldaTec.RulesEngine;


public class ProblemsInTheHoodDialog : AbstractModalDialog
{
    #region Serialized Fields

    [SerializeField] private Image characterPortraitImage;

    #endregion

    #region AbstractDialog Implementation

    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
        // The current player's police id is read from the single game row and used to pick the
        // portrait sprite.
        Row currentPlayer = state.state["game"].First().Get<Row>("currentPlayer");
        string playerID = currentPlayer.Get<Row>("police").Get<Text>("id");
        characterPortraitImage.sprite = UI.Instance.Assets.GetCharacterCard(playerID).portraitSprite;

        Open(UI.Instance.DrawnEventCardPosition);
    }

    protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
    {
        // Only the first token names the event. Any of the four cases dismisses the dialog, so it
        // closes as soon as one of these events arrives, whether or not a button was clicked here.
        switch (tokens[0])
        {
            case "PHASE":
            case "server_CHECK_FOR_REROLLPUNKS_AIR_SUPPORT":
            case "DECREASE_PUNK_SUPPLY":
            case "server_TEST_FOR_GANGS":

                UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                break;
        }
    }

    #endregion

    #region Unity Button Callbacks

    public void OnLeftButtonClicked()
    {
        OnButtonClick("PITH_CHOICE_ADD");
    }

    public void OnRightButtonClicked()
    {
        OnButtonClick("PITH_CHOICE_REMOVE");
    }

    #endregion
}
