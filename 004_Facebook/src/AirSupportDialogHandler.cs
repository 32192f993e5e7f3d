/*
 * Keeps one air-support dialog on screen at a time. Create reads the game phase, instantiates the
 * matching prefab under this transform and initialises its dialog script, and DismissCurrentDialog
 * closes the dialog and clears the reference. Incoming server events are split on backslashes and
 * forwarded to the open dialog, and the highlight, selected-card and card-removal calls reach it
 * the same way. The processingEvent flag blocks new dialogs from creation until dismissal, and
 * evidence-board dragging is disabled over the same span. AllowEventProcessing(false) both stops
 * event forwarding and keeps the dialog hidden.
 */
using UnityEngine;

using GaldaTec.RulesEngine;

using HardCore.Blackboard;

public class AirSupportDialogHandler : MonoBehaviour
{
    [SerializeField]
    [MinValue(0f)]
    private float defaultTransitionDuration = 0.5f;

    [SerializeField]
    private GameObject placePunksAirSupportDialog;

    [SerializeField]
    private GameObject bustPunksAirSupportDialog;

    [SerializeField]
    private GameObject emergencyAirSupportDialog;

    [SerializeField]
    private GameObject gasLeakAirSupportDialog;

    [SerializeField]
    private GameObject dedicatedOfficerAirSupportDialog;

    /// <summary>
    /// The instantiated dialog, or null when none is open. Every forwarding method checks it first.
    /// </summary>
    private GameObject cachedDialog;

    private RectTransform rectTransform;

    /// <summary>
    /// Set when a dialog is created and cleared on dismissal, so Create ignores requests while a
    /// dialog is up.
    /// </summary>
    private bool processingEvent;

    private bool allowEventProcessing = true;

    public RectTransform RectTransform
    {
        get
        {
            if (!rectTransform)
            {
                rectTransform = transform as RectTransform;
            }
            return rectTransform;
        }
    }

    public bool DialogIsActive
    {
        get
        {
            return cachedDialog != null;
        }
    }

    public float DefaultTransitionDuration
    {
        get
        {
            return defaultTransitionDuration;
        }
    }

    private void OnDisable()
    {
        // The gate is reset before dismissing, so a dialog created after the component is
        // re-enabled is not hidden.
        allowEventProcessing = true;
        DismissCurrentDialog();
    }

    private void Update()
    {
        // A dialog that CreateDialog hid while processing was disallowed is shown again on the
        // first frame after AllowEventProcessing(true).
        if (allowEventProcessing && cachedDialog && !cachedDialog.activeInHierarchy)
        {
            cachedDialog.SetActive(true);
        }
    }

    public void Create(GameState state)
    {
        if (processingEvent)
        {
            return;
        }
        if (cachedDialog != null)
        {
            DismissCurrentDialog();
        }

        // The phase comes from the first entry of the game table. A phase not listed below leaves
        // no dialog open.
        string phase = (string)state.state["game"].First().Get<Text>("phase");

        switch (phase)
        {
            case "placePunksAirSupport":
            {
                CreateDialog<AirSupportPlacePunksDialog>(placePunksAirSupportDialog, state);
                break;
            }
            case "punksAirSupport":
            {
                CreateDialog<AirSupportBustPunksDialog>(bustPunksAirSupportDialog, state);
                break;
            }
            case "emergencyAirSupport":
            {
                CreateDialog<AirSupportEmergencyDialog>(emergencyAirSupportDialog, state);
                break;
            }
            case "preventGasExplosionWithAirSupport":
            {
                CreateDialog<AirSupportGasLeakDialog>(gasLeakAirSupportDialog, state);
                break;
            }
            case "dedicatedOfficerAirSupport":
            {
                CreateDialog<AirSupportDedicatedOfficerDialog>(dedicatedOfficerAirSupportDialog, state);
                break;
            }
        }
    }

    public void ProcessEvent(string ev, GameState endState)
    {
        // While event processing is disallowed, the event is dropped, not queued.
        if (allowEventProcessing)
        {
            // For example, server_TEST_FOR_GANGS\2 becomes the tokens server_TEST_FOR_GANGS and 2.
            // Empty pieces from doubled or trailing backslashes are removed, and the dialogs
            // switch on the first token.
            var tokens = ev.Split(
                new[] { '\\' },
                System.StringSplitOptions.RemoveEmptyEntries
            );
            ProcessEvent(tokens, endState);
        }
    }

    public void ActivateDropHighlight()
    {
        if (cachedDialog)
        {
            AbstractAirSupportDialog dialog = cachedDialog.GetComponent<AbstractAirSupportDialog>();
            if (dialog)
            {
                dialog.ActivateDropHighlight();
            }
        }
    }

    public void DeactivateDropHighlight()
    {
        if (cachedDialog)
        {
            AbstractAirSupportDialog dialog = cachedDialog.GetComponent<AbstractAirSupportDialog>();
            if (dialog)
            {
                dialog.DeactivateDropHighlight();
            }
        }
    }

    public void DismissCurrentDialog()
    {
        // The flag is cleared and drag is re-enabled even when no dialog is open, which undoes
        // what CreateDialog set.
        processingEvent = false;
        UI.Instance.GameplayScreen.EnableEvidenceBoardDrag();
        if (cachedDialog != null)
        {
            AbstractModalDialog dialog = cachedDialog.GetComponent<AbstractModalDialog>();
            if (dialog)
            {
                dialog.Close();
            }
        }
        cachedDialog = null;
    }

    public void AllowEventProcessing(bool state)
    {
        allowEventProcessing = state;
    }

    public int GetSelectedAirSupportCard()
    {
        if (cachedDialog)
        {
            AbstractAirSupportDialog dialog = cachedDialog.GetComponent<AbstractAirSupportDialog>();
            if (dialog)
            {
                return dialog.SelectedCard;
            }
        }
        // -1 means no dialog is open.
        return -1;
    }

    public void RemoveAirSupportCard(PlayerPoliceCard card)
    {
        if (cachedDialog)
        {
            AbstractAirSupportDialog dialog = cachedDialog.GetComponent<AbstractAirSupportDialog>();
            if (dialog)
            {
                dialog.OnCardRemoved(card);
            }
        }
    }

    private void CreateDialog<T>(GameObject prefab, GameState state) where T : AbstractAirSupportDialog
    {
        cachedDialog = Instantiate(prefab);
        if (cachedDialog)
        {
            RectTransform dialogTransform = cachedDialog.transform as RectTransform;
            // Passing false keeps the prefab's local layout under this RectTransform.
            dialogTransform.SetParent(RectTransform, false);
            T script = cachedDialog.GetComponent<T>();
            if (script)
            {
                // Create runs before the possible SetActive(false), so the dialog builds its state
                // while it is still active.
                script.Create(state);
            }
            if (!allowEventProcessing)
            {
                cachedDialog.SetActive(false);
            }
        }
        // These two steps run even if instantiation produced nothing, so Create stays blocked
        // until DismissCurrentDialog is called.
        processingEvent = true;
        UI.Instance.GameplayScreen.DisableEvidenceBoardDrag();
    }

    private void ProcessEvent(string[] tokens, GameState endState)
    {
        if (cachedDialog)
        {
            AbstractModalDialog dialog = cachedDialog.GetComponent<AbstractModalDialog>();
            if (dialog)
            {
                dialog.ProcessEvent(tokens, endState);
            }
        }
    }
}
