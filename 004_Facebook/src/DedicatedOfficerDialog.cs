/*
 * Offers to bring an officer out of storage. OnCreate searches the "officers" table for an officer
 * that has no location and a status of "alive", and the storage button is enabled only if one is
 * found. UseStorage sends DEDICATED_OFFICER with that officer's index, and Cancel sends
 * DEDICATED_OFFICER_NONE; each sends only after PleaseMayI approves. Die roll, cleanup and bust
 * events are only logged, and either of two server events closes the dialog.
 */
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;
using UnityEngine;
using UnityEngine.UI;

public class DedicatedOfficerDialog : AbstractModalDialog
{
    [SerializeField] public Button useStorageButton;

    /// <summary>
    /// -1 means no stored officer was found. It is reset on each OnCreate and checked again in
    /// UseStorage.
    /// </summary>
    private int useStorageIndex;

    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
        useStorageIndex = -1;
        
        var officers = state.state["officers"].Get();
        // If several officers match, the last one in table order is kept.
        foreach (var officer in officers)
        {
            var officerLocation = officer.Get<Row>("location");
            if (officerLocation == null)
            {
                var status = (string)officer.Get<Text>("status");
                if (status == "alive")
                {
                    useStorageIndex = (int)officer.Get<Number>("index");
                }
            }
        }
        
        useStorageButton.interactable = (useStorageIndex != -1);

        var openLocation = UI.Instance.GameplayScreen.ReserveTokensWidget.OfficerStorageTransform;
        // Converts the reserve storage slot's position into a point in the UI root rectangle for
        // Open.
        Open(openLocation.GetLocalPointInRectangle(UI.Instance.RectTransform));
    }

	protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
	{
	    var command = tokens[0];

	    switch (command)
	    {
	        case "DIE_ROLL":
                Debug.Log("show die roll: " + tokens[1]);
                break;

            case "DEDICATED_HOOD_CLEANUP":
                Debug.Log("show hood cleanup: " + tokens[1]);
                break;
	            
            case "BUST_SUCCESS":
                Debug.Log("show bust success: " + tokens[1]);
                break;
	            
            case "server_CHECK_DEDICATED_OFFICER_AIR_SUPPORT":
            case "server_TEST_FOR_GANGS":
                UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
                break;
	    }
	}

    public void UseStorage()
    {
        if (useStorageIndex != -1)
        {
            var gameState = UI.Instance.GameState;
            var gameplayScreen = UI.Instance.GameplayScreen;

            // The backslash separates the command name from its argument.
            var command = "DEDICATED_OFFICER\\" + useStorageIndex;

            if (gameplayScreen.PleaseMayI(command))
            {
                gameState.SetCommand(command);              
            }
        }
    }    

    public void Cancel()
    {
        var gameState = UI.Instance.GameState;
        var gameplayScreen = UI.Instance.GameplayScreen;

        var command = "DEDICATED_OFFICER_NONE";

        if (gameplayScreen.PleaseMayI(command))
        {
            gameState.SetCommand(command);
        }
    }
}
