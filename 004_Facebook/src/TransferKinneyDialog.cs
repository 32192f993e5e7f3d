/*
 * Offers the current player two ways to transfer: four police cards, or one donut plus one police
 * card. Only the buttons whose command the rules engine permits on open are shown. A click checks
 * permission again before sending its command. The dialog closes when a transfer or forced-discard
 * event arrives, and cancel closes it locally.
 */
using UnityEngine;
using HardCore.Blackboard;
using GaldaTec;
using GaldaTec.RulesEngine;

public class TransferKinneyDialog : AbstractModalDialog
{
    #region Serialized Fields

    [SerializeField] private GameObject fourCardsButton;
    [SerializeField] private GameObject oneDonutOneCardButton;

    #endregion

    #region AbstractDialog Implementation

    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
        GameplayScreen ui = UI.Instance.GameplayScreen;

        // These checks run once, before opening; a hidden button means that option was not allowed
        // when the dialog was created.
        bool fourCards = ui.PleaseMayI("TRANSFER\\4POLICE");
        bool donutCard = ui.PleaseMayI("TRANSFER\\DONUT+POLICE");

        fourCardsButton.SetActive(fourCards);
        oneDonutOneCardButton.SetActive(donutCard);

        Row currentPlayer = state.state["game"].First().Get<Row>("currentPlayer");
        string playerID = currentPlayer.Get<Row>("police").Get<Text>("id");

        Vector2 portraitPosition = UI.Instance.GameplayScreen.GetPlayerPortraitPosition(playerID);
        Open(portraitPosition);
    }

    protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
    {
        switch (tokens[0])
        {
            case "TRANSFER_KINNEY":
            // Either event ends the dialog; any other event leaves it open.
            case "FORCE_DISCARD":
                
                UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                break;
        }
    }

    #endregion

    #region Unity Button Callbacks

    public void UpgradeWithCards()
    {
        UnityGameState gameState = UI.Instance.GameState;
        GameplayScreen ui = UI.Instance.GameplayScreen;
        string command = "TRANSFER\\4POLICE";
        // Permission is checked again at click time, so a stale button cannot send a command the
        // rules engine now refuses.
        if (ui.PleaseMayI(command))
        {
            gameState.SetCommand(command);
        }
    }

    public void UpgradeWithDonut()
    {
        UnityGameState gameState = UI.Instance.GameState;
        GameplayScreen ui = UI.Instance.GameplayScreen;
        string command = "TRANSFER\\DONUT+POLICE";
        if (ui.PleaseMayI(command))
        {
            gameState.SetCommand(command);
        }
    }

    /// <summary>
    /// Closes the dialog only; no command is sent.
    /// </summary>
    public void Cancel()
    {
        UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
    }

    #endregion
}
