/*
 * Lets the current player pick one of four cop stats to upgrade, in a dialog that opens from their
 * portrait. Each stat's button is shown only if its UPGRADECOP command is permitted on open. The
 * buttons route through UpgradeStat with the stat name. The dialog closes on an upgrade event or
 * on cancel, which sends nothing.
 */
using UnityEngine;
using HardCore.Blackboard;
using GaldaTec.RulesEngine;

public class UpgradeCopStatDialog : AbstractModalDialog
{
    #region Serialized Fields

    [SerializeField] private GameObject speedButton;
    [SerializeField] private GameObject investigationButton;
    [SerializeField] private GameObject arrestButton;
    [SerializeField] private GameObject emergencyButton;

    #endregion

    #region AbstractDialog Implementation

    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
        GameplayScreen ui = UI.Instance.GameplayScreen;

        // These stat names must match the strings the buttons pass to UpgradeStat, since both
        // build the same command text.
        bool speed = ui.PleaseMayI("UPGRADECOP\\speed");
        bool investigation = ui.PleaseMayI("UPGRADECOP\\investigation");
        bool arrest = ui.PleaseMayI("UPGRADECOP\\arrest");
        bool emergency = ui.PleaseMayI("UPGRADECOP\\emergency");

        speedButton.SetActive(speed);
        investigationButton.SetActive(investigation);
        arrestButton.SetActive(arrest);
        emergencyButton.SetActive(emergency);

        Row currentPlayer = state.state["game"].First().Get<Row>("currentPlayer");
        string playerID = currentPlayer.Get<Row>("police").Get<Text>("id");

        Vector2 portraitPosition = UI.Instance.GameplayScreen.GetPlayerPortraitPosition(playerID);
        Open(portraitPosition);
    }

    /// <summary>
    /// Only the UPGRADE event closes the dialog; any other event leaves it open.
    /// </summary>
    protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
    {
        switch (tokens[0])
        {
            case "UPGRADE":
                
                UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                break;
        }
    }

    #endregion

    #region Unity Button Callbacks

    /// <summary>
    /// Appends the stat to the prefix, so "arrest" gives UPGRADECOP\arrest. It checks that command
    /// with PleaseMayI and sends it only if allowed, so a click on an option that is no longer
    /// permitted does nothing.
    /// </summary>
    public void UpgradeStat(string stat)
    {
        UnityGameState gameState = UI.Instance.GameState;
        GameplayScreen ui = UI.Instance.GameplayScreen;
        string command = "UPGRADECOP\\" + stat;
        if (ui.PleaseMayI(command))
        {
            gameState.SetCommand(command);
        }
    }

    /// <summary>
    /// Closes the dialog without sending any upgrade command.
    /// </summary>
    public void Cancel()
    {
        UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
    }

    #endregion

}
