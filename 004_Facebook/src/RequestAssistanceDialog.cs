/*
 * Lets players confirm or cancel a request for assistance, with confirm enabled only while at
 * least one player is committed. On open, the count of committed players is seeded by asking the
 * rules engine, for each player, whether unchoosing that player is permitted. Add and remove
 * events then keep the count in step. The dialog opens from the committed card's board position
 * when there is one, otherwise from the drawn police card position, and closes on a phase change.
 */
using UnityEngine;
using UnityEngine.UI;
using GaldaTec;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;
using System.Collections.Generic;

public class RequestAssistanceDialog : AbstractModalDialog
{
    #region Serialized Fields

    [SerializeField] private Button confirmButton;

    #endregion

    #region Private Variables

    /// <summary>
    /// Reset in OnCreate and moved by exactly one per add or remove event, so it matches the game
    /// only while each such event reaches this dialog.
    /// </summary>
    private int committedPlayers;

    #endregion

    #region AbstractDialog Implementation

    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
        committedPlayers = 0;

        //  ------------------------------
        //  PLEASE MAY I?
        GameplayScreen ui = UI.Instance.GameplayScreen;
        List<Row> players = state.state["players"].Get();
        foreach (Row player in players)
        {
            // A player counts as committed when unchoosing them is allowed. For example, with
            // three players of whom two may be unchosen, the count starts at 2 and confirm is
            // enabled.
            string command = "UNCHOOSE_REQUEST_ASSISTANCE_PLAYER\\" + player.Get<Text>("playerID");
            if (ui.PleaseMayI(command))
            {
                committedPlayers++;
            }
        }

        confirmButton.interactable = committedPlayers > 0;
        //  ------------------------------

        Row requestAssistanceCardCommitted = state.state["game"].First().Get<Row>("requestAssistanceCardCommitted");
        if (requestAssistanceCardCommitted != null)
        {
            // The index is stored as a Number; it is cast to float and truncated to int to look up
            // the card's screen position.
            int index = (int)(float)requestAssistanceCardCommitted.Get<Number>("index");
            Vector2 position = UI.Instance.GameplayScreen.GetCardPosition(index);
            Open(position);
        }
        else
        {
            Open(UI.Instance.DrawnPoliceCardPosition);
        }
    }

    protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
    {
        switch(tokens[0])
        {
            case "ADD_REQUEST_ASSISTANCE_PLAYER":
                committedPlayers++;
                break;
            case "REMOVE_REQUEST_ASSISTANCE_PLAYER":
                committedPlayers--;
                break;
            case "PHASE":
                UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                break;
        }
        // Runs after every event, including unrelated ones, so the button state always follows the
        // current count.
        confirmButton.interactable = committedPlayers > 0;
    }

    #endregion

    #region Button Callbacks

    public void Cancel()
    {
        UnityGameState gameState = UI.Instance.GameState;
        GameplayScreen ui = UI.Instance.GameplayScreen;
        string command = "CANCEL_REQUEST_ASSISTANCE";
        // The command is sent only when the rules engine permits it; otherwise the click does
        // nothing.
        if (ui.PleaseMayI(command))
        {
            gameState.SetCommand(command);
        }
    }

    public void Confirm()
    {
        UnityGameState gameState = UI.Instance.GameState;
        GameplayScreen ui = UI.Instance.GameplayScreen;
        string command = "COMPLETE_REQUEST_ASSISTANCE";
        if (ui.PleaseMayI(command))
        {
            gameState.SetCommand(command);
        }
    }

    #endregion
}
