/*
 * Shows a modal at the escort van's position offering escort, leave or cancel. Unlike the other
 * dialogs, it sends no commands and ignores every event. Each button dismisses the dialog, and
 * escort and leave then call the callbacks stored by Init. If Init was not called, those buttons
 * only dismiss.
 */
using GaldaTec.RulesEngine;
using UnityEngine;
using UnityEngine.UI;
using System;

public class EscortVanDialog : AbstractModalDialog
{
    [SerializeField]
    public Button escortButton;
    [SerializeField]
    public Button leaveButton;
    [SerializeField]
    public Button cancelButton;

    Action onEscort;
    Action onLeave;

    protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online)
    {
        string escortVanName = UnityGameState.EscortVanName;
        string escortVanVehicle = UI.Instance.GameState.FindVehicle(state.state, escortVanName); 
        // The location manager is indexed first by vehicle, then by van name, to get the van's own
        // transform inside that vehicle.
        Vector3 worldPos = UI.Instance.GameState.LocationManager[ escortVanVehicle ][ escortVanName ].position;
        Open( UI.Instance.GetComponent<Canvas>().WorldToCanvas( worldPos ) );
    }

    protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online)
    {
    }

    public void Init(Action onEscort, Action onLeave)
    {
        this.onEscort = onEscort;
        this.onLeave = onLeave;
    }

    public void Cancel()
    {
        UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
    }

    public void Escort()
    {
        // The dialog is dismissed before the callback runs, so a callback that opens another
        // dialog is not closed by this dismissal.
        UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
        if (onEscort != null)
        {
            onEscort();
        }
    }

    public void Leave()
    {
        UI.Instance.GameplayScreen.ModalDialogHandler.DismissCurrentDialog();
        if (onLeave != null)
        {
            onLeave();
        }
    }
}
