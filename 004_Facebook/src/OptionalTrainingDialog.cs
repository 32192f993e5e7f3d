using UnityEngine;
using HardCore.Blackboard;
using GaldaTec.RulesEngine;
using Text = HardCore.Blackboard.Text;

/// <summary>
/// Slots are fixed in the prefab. Players beyond the slot count are not shown, and spare slots are
/// hidden.
/// </summary>
public class OptionalTrainingDialog : AbstractModalDialog
{
    #region Inspector Assigned
    // any number of players could join the game, so we can't rely on dynamically placing
    // draggables as the number of players could potentially be 3.
    // there will be a max of four players. this will rely on checking the player count and
    // only showing existing players
    [SerializeField]
    private OptionalTrainingDraggable[] draggables;
    #endregion

    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
        // populate players
        var players = state.state["players"].Get();
        for (var i = 0; i < draggables.Length; ++i)
        {
            // Players map to slots by list order, so slot i shows players[i].
            if (i < players.Count)
            {
                // make the container active and set the player
                draggables[i].TopParent.gameObject.SetActive(true);
                draggables[i].Create(players[i]);
            }
            else
            {
                // make the other containers inactive
                draggables[i].TopParent.gameObject.SetActive(false);
            }
        }
        Open(UI.Instance.DrawnEventCardPosition);
    }

    protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
    {
        switch (tokens[0])
        {
            case "OPTIONAL_TRAINING_CHOOSE":
                ChoosePlayer(tokens[1]);
                break;
            case "OPTIONAL_TRAINING_UNCHOOSE":
                UnchoosePlayer(tokens[1]);
                break;
            // The gang test closes this dialog even if the player never confirmed.
            case "server_TEST_FOR_GANGS":
                UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                break;
        }
    }

    /// <summary>
    /// Function to call when the confirm button is clicked.
    /// </summary>
    public void Confirm()
    {
        var gameState = UI.Instance.GameState;
        var game = UI.Instance.GameplayScreen;
        string command = "OPTIONAL_TRAINING_COMPLETE";
        
        if (game.PleaseMayI(command))
        {
            gameState.SetCommand(command);
        }
    }

    #region Handlers
    private void ChoosePlayer(string playerId)
    {
        foreach (var entry in draggables)
        {
            // Every slot with a matching PlayerID is updated. An unknown id changes nothing.
            if (entry.PlayerID == playerId)
            {
                entry.ChoosePlayer();
            }
        }
    }

    private void UnchoosePlayer(string playerId)
    {
        foreach (var entry in draggables)
        {
            if (entry.PlayerID == playerId)
            {
                entry.UnchoosePlayer();
            }
        }
    }
    #endregion
}
