using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;

/// <summary>
/// Shows a dialog where officers are dragged to precincts. Confirm becomes available only after
/// some officer differs from its assistance destination.
/// </summary>
public class OfficerAssistanceDialog : AbstractModalDialog
{
    #region Inspector Assigned
    [SerializeField]
    private Button confirmButton = null;
    #endregion

    /// <summary>
    /// Dictionary that holds onto all the key value pairs.
    /// Key := Officer Index
    /// Value := Empty Value or Reference to Precinct
    /// </summary>
    private Dictionary<int, string> officerLocations;

    /// <summary>
    /// List of strings that represent the changes to correctly set the officers positions in the states.
    /// This is used because despite the initial spread of each dictionary, this needs to happen on a delay.
    /// </summary>
    private List<string> commandsToSend;

    #region Overrides
    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
        // calculate the position of the drawn card then open to that location
        Row drawn = state.state["game"].First().Get<Row>("officerAssistanceCardCommitted");
        // Opens from the committed card's hand position when one is recorded, otherwise from the
        // drawn police card position.
        if (drawn != null)
        {
            int index = (int)drawn.Get<Number>("index");
            Vector2 pos = UI.Instance.GameplayScreen.GetCardPosition(index);
            Open(pos);
        }
        else
        {
            Open(UI.Instance.DrawnPoliceCardPosition);
        }

        // create the officer allocation tracking system
        officerLocations = new Dictionary<int, string>();
        List<Row> officers = state.state["officers"].Get();
        foreach (var officer in officers)
        {
            int index = (int)officer.Get<Number>("index");
            Text location = officer.Get<Text>("location");
            string locationId = string.Empty;
            if(location != null)
            {
                // if location isn't null, then fill in the value
                locationId = (string)location;
            }
            officerLocations.Add(index, locationId);
        }

        // disable the confirm button initially
        confirmButton.interactable = false;

        // create the delay processing system and populate it
        commandsToSend = new List<string>();
        List<Row> officersToSet = state.state["officers"].Get();
        foreach (var officer in officersToSet)
        {
            // queue an allocation command for each officer that has a location
            int index = (int)officer.Get<Number>("index");
            // The "location" column is read here as a Row and above as Text. A command is queued
            // only when the Row read succeeds.
            Row location = officer.Get<Row>("location");
            if (location != null)
            {
                string locationName = (string)location.Get<Text>("name");
                // Produces "ALLOCATE_OFFICER\3\Park" for officer 3 at a precinct named "Park".
                // This matches the backslash token format parsed by ModalDialogHandler.
                string cmd = "ALLOCATE_OFFICER\\" + index + "\\" + locationName;
                commandsToSend.Add(cmd);
            }
        }
	}

    private void Update()
    {
        // check if there is a command to send, then send it
        if (commandsToSend != null && commandsToSend.Count > 0)
        {
            UnityGameState gameState = UI.Instance.GameState;
            
            // pop the command being sent from the list
            string command = commandsToSend[0];
            gameState.SetCommand(command);
            // Removes the first equal string. Duplicate commands are still sent once each, in
            // order.
            commandsToSend.Remove(command);
        }
    }

    protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
    {
        switch (tokens[0])
        {
            // Any phase change closes this dialog.
            case "PHASE":
                UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                break;
            case "ALLOCATE_OFFICER":
                // enable the confirm button if officer has moved
                confirmButton.interactable = OfficerHasMoved(endState.state);
                break;
        }
    }
    #endregion

    /// <summary>
    /// Function to call when the confirm button is clicked.
    /// </summary>
    public void Confirm()
    {
        UnityGameState gameState = UI.Instance.GameState;
        GameplayScreen game = UI.Instance.GameplayScreen;
        string command = "OFFICER_ASSISTANCE_COMPLETE";
        
        if (game.PleaseMayI(command))
        {
            gameState.SetCommand(command);
        }
    }

    /// <summary>
    /// Function to call when the cancel button is clicked.
    /// </summary>
    public void Cancel()
    {
        UnityGameState gameState = UI.Instance.GameState;
        GameplayScreen game = UI.Instance.GameplayScreen;
        string command = "CANCEL_OFFICER_ASSISTANCE";

        if (game.PleaseMayI(command))
        {
            gameState.SetCommand(command);
        }
    }

    /// <summary>
    /// Checks if any officer's location differs from its assistance destination.
    /// </summary>
    private bool OfficerHasMoved(Database state)
    {
        Row game = state["game"].First();
        List<Row> officers = state["officers"].Get();

        bool anyOfficerMoved = false;

        foreach (var officer in officers)
        {
            int index = (int)officer.Get<Number>("index");

            string targetField = "officerAssistanceDestination_" + index;
            string officerDestination = (string)game.Get<Text>(targetField);

            string officerLocation = (string)officer.Get<Text>("location");

            if(officerDestination != officerLocation)
            {
                anyOfficerMoved = true;
            }
        }

        return anyOfficerMoved;
    }
}
