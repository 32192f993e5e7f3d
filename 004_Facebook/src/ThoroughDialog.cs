/*
 * Lets the current player choose whether to shuffle the investigation deck of the current target.
 * The deck widget is built from the target and the cards already known for it. The dialog shows
 * the player's portrait, opens from that portrait's position and closes on a phase change.
 */
using UnityEngine;
using UnityEngine.UI;

using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;
using GaldaTec.RulesEngine;


public class ThoroughDialog : AbstractModalDialog
{
    #region Serialized Fields

    [SerializeField] private Image characterPortraitImage;
    [SerializeField] private InvestigationDeckWidget deckWidget;

    #endregion

    #region AbstractDialog Implementation

    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
        // The game row is read from MostRecentState rather than the state argument, so the deck
        // and the portrait follow the latest state held by UnityGameState.
        Row game = UI.Instance.GameState.MostRecentState.state["game"].First();
        string target = (string)game.Get<Text>("investigateTarget");
        // The field name is built from the target; for a target "B" it reads knownCards_B. The
        // string is handed unparsed to BuildDeck.
        string knownCardsString = (string)game.Get<Text>("knownCards_" + target);

        deckWidget.BuildDeck(target, knownCardsString);

        Row currentPlayer = game.Get<Row>("currentPlayer");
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
        OnButtonClick("CHOICE_THOROUGH_SHUFFLE");
    }

    public void OnRightButtonClicked()
    {
        OnButtonClick("CHOICE_THOROUGH_DONTSHUFFLE");
    }

    #endregion
}
