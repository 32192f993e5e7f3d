using System;
using UnityEngine;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;

/// <summary>
/// Owns at most one open modal dialog at a time, held in cachedDialog, and picks its prefab from
/// the game phase string.
/// </summary>
public class ModalDialogHandler : MonoBehaviour
{
    // -----------------------------------
    #region Inspector Assigned
    // -----------------------------------
    // Unique Dialogs
    [SerializeField] [Header("Unique Dialogs")]
    private GameObject gutFeelingDialog = null;
    [SerializeField]
    private GameObject problemsInTheHoodDialog = null;
    [SerializeField]
    private GameObject allocateResourcesDialog = null;
    [SerializeField]
    private GameObject donutRunDialog = null;
    [SerializeField]
    private GameObject freshPerspectiveDialog = null;
    [SerializeField]
    private GameObject freshPerspectiveChoiceDialog = null;
    [SerializeField]
    private GameObject optionalTrainingDialog = null;
    [SerializeField]
    private GameObject carTheftModalDialog = null;
    [SerializeField]
    private GameObject discardDialog = null;
    // special reward choice dialogs
    [SerializeField]
    private GameObject resourcefulDialog = null;
    [SerializeField]
    private GameObject thoroughDialog = null;
    [SerializeField]
    private GameObject intuitionDialog = null;
    [SerializeField]
    private GameObject leaveBuryDialog = null;
    [SerializeField]
    private GameObject insightfulDialog = null;
    [SerializeField]
    private GameObject organizedDialog = null;
    [SerializeField]
    private GameObject committedDialog = null;
    [SerializeField]
    private GameObject chooseRewardDialog = null;
    [SerializeField]
    private GameObject ruggedDialog = null;
    [SerializeField]
    private GameObject surveillanceDialog = null;
    // overburdened dialogs
    [SerializeField]
    private GameObject overburdenedDialog;
    [SerializeField]
    private GameObject overburdenedRemoveOfficersPrefab = null;

    // Gameplay Dialogs
    [SerializeField] [Header("Gameplay Dialogs")]
    private GameObject requestAssistanceDialog = null;
    [SerializeField]
    private GameObject officerAssistanceDialog = null;
    [SerializeField]
    private GameObject officerDownDialog = null;
    [SerializeField]
    private GameObject cityKnowledgeDialog = null;
    [SerializeField]
    private GameObject crimeWaveDialog = null;
    [SerializeField]
    private GameObject dedicatedOfficerDialog = null;

    // Special Event Dialogs
    [SerializeField] [Header("Special Event Dialogs")]
    private GameObject escortVanDialog = null;

    // Upgrade Dialogs
    [SerializeField] [Header("Upgrade Dialogs")]
    private GameObject upgradeCopStatDialog;
    [SerializeField]
    private GameObject upgradeKinneyDialog;

    // Common
    [MinValue(0)]
    [SerializeField]
    private float defaultTransitionDuration = 0.5f;
    #endregion

    // -----------------------------------
    #region Open Backing Fields
    // -----------------------------------
    private GameObject cachedDialog;

    private RectTransform rectTransform;
    #endregion

    // -----------------------------------
    #region Private Backing Fields
    // -----------------------------------
    private bool allowEventProcessing = true;

    /// <summary>
    /// Set when a dialog is created and cleared when it is dismissed. While set, Create is ignored,
    /// so a later state arriving before the dialog has closed cannot replace it.
    /// </summary>
    private bool processingEvent;
    #endregion

    #region Properties
    /// <summary>
    /// Cached lazily because the handler may be asked for it before Awake order is settled. It
    /// stays null if this object has no RectTransform.
    /// </summary>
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
        get { return cachedDialog != null; }
    }

    public float DefaultTransitionDuration
    {
        get { return defaultTransitionDuration; }
    }
    #endregion

    /// <summary>
    /// When routing is disabled, then dismiss the current dialog.
    /// This handles when the game screen is hidden
    /// </summary>
    private void OnDisable()
    {
        // Resets the gate so that a dialog created after re-enabling is not left hidden by a stale
        // "disallow" setting.
        allowEventProcessing = true;
        DismissCurrentDialog();
    }

    /// <summary>
    /// Reenables the dialog gameobject when it is possible to process event updates.
    /// When event processing is disabled, the dialog will still prompt users, but
    /// will not allow updates to be executed locally
    /// </summary>
    private void Update()
    {
        // Counterpart to CreateDialog, which hides new dialogs while processing is disallowed.
        // Once processing is allowed again, the hidden dialog is shown on the next frame.
        if (allowEventProcessing && cachedDialog && !cachedDialog.activeInHierarchy)
        {
            cachedDialog.SetActive(true);
        }
    }

    #region Commands
    /// <summary>
    /// Creates a modal dialog based on the given state.
    /// Dismisses the currently open dialog if one exists.
    /// </summary>
    /// <param name="state">The game state to use to initialize a dialog</param>
    public void Create(GameState state)
    {
        // Once any dialog has been created, this stays true until DismissCurrentDialog. New phases
        // are dropped until the current dialog dismisses itself.
        if (processingEvent)
        {
            // if we were in the middle of processing an event, skip creating a model
            // Workaround for issue where the receiving of new events may happen before
            // UI animations have completed
            return;
        }

        if (cachedDialog != null)
        {
            // if there is an existing dialog, cancel it
            DismissCurrentDialog();
        }
        
        // Assumes the "game" table always has a row with a "phase" text. A phase with no case here
        // opens no dialog, but any earlier dialog is still dismissed.
        Row game = state.state["game"].First();
        string phase = (string)game.Get<Text>("phase");
        switch (phase)
        {
            case "problemsInTheHoodChoice":
                CreateDialog<ProblemsInTheHoodDialog>(problemsInTheHoodDialog, state);
                break;
            case "chooseInvestigationDeck":
                CreateDialog<GutFeelingDialog>(gutFeelingDialog, state);
                break;
            case "allocateResources":
                CreateDialog<AllocateResourcesDialog>(allocateResourcesDialog, state);
                break;
            case "donutRun":
                CreateDialog<DonutRunModalDialog>(donutRunDialog, state);
                break;
            case "choosePerspectiveDeck":
                CreateDialog<FreshPerspectiveModalDialog>(freshPerspectiveDialog, state);
                break;
            case "reshufflePerspectiveDeckYesNo":
                CreateDialog<FreshPerspectiveChoiceDialog>(freshPerspectiveChoiceDialog, state);
                break;
            case "optionalTraining":
                CreateDialog<OptionalTrainingDialog>(optionalTrainingDialog, state);
                break;
            case "handleCarTheft":
                CreateDialog<CarTheftModalDialog>(carTheftModalDialog, state);
                break;
            case "requestAssistance":
                CreateDialog<RequestAssistanceDialog>(requestAssistanceDialog, state);
                break;
            case "officerAssistance":
                CreateDialog<OfficerAssistanceDialog>(officerAssistanceDialog, state);
                break;
            case "cityknowledge_choice":
                CreateDialog<CityKnowledgeDialog>(cityKnowledgeDialog, state);
                break;
            case "crimeWave":
                CreateDialog<CrimeWaveDialog>(crimeWaveDialog, state);
                break;
            // All four discard phases share one prefab, and ForceDiscardDialog reads the state to
            // tell them apart.
            case "discardExcess":
            case "discardInjury":
            case "discardRugged":
            case "discardTransfer":
                CreateDialog<ForceDiscardDialog>(discardDialog, state);
                break;
            case "dedicatedOfficer":
                CreateDialog<DedicatedOfficerDialog>(dedicatedOfficerDialog, state);
                break;
            case "overburdenedRemoveOfficers":
                // This phase uses a field named as a prefab rather than a dialog, but it is
                // instantiated the same way.
                CreateDialog<OverburdenedRemoveOfficersDialog>(
                    overburdenedRemoveOfficersPrefab, state);
                break;
            case "officerDown":
                CreateDialog<OfficerDownDialog>(officerDownDialog, state);
                break;
            // handle rewards dialogs
            case "resourceful_choice":
                CreateDialog<ResourcefulDialog>(resourcefulDialog, state);
                break;
            case "thorough_choice":
                CreateDialog<ThoroughDialog>(thoroughDialog, state);
                break;
            case "intuition_choice":
                CreateDialog<IntuitionDialog>(intuitionDialog, state);
                break;
            case "eventLeaveOrBury":
                CreateDialog<LeaveBuryDialog>(leaveBuryDialog, state);
                break;
            case "insightful_choice":
                CreateDialog<InsightfulDialog>(insightfulDialog, state);
                break;
            case "organized_choice":
                CreateDialog<OrganizedDialog>(organizedDialog, state);
                break;
            case "committed_choice":
                CreateDialog<CommittedDialog>(committedDialog, state);
                break;
            case "chooseReward":
                CreateDialog<ChooseRewardDialog>(chooseRewardDialog, state);
                break;
            case "rugged_choice":
                CreateDialog<RuggedDialog>(ruggedDialog, state);
                break;
            case "surveillance_choice":
                CreateDialog<SurveillanceDialog>(surveillanceDialog, state);
                break;
            case "overburdenedChoice":
                CreateDialog<OverburdenedDialog>(overburdenedDialog, state);
                break;
        }
    }

    /// <summary>
    /// Process a specific event and passing in the result state of actions
    /// </summary>
    /// <param name="ev"></param>
    /// <param name="endState"></param>
    public void ProcessEvent(string ev, GameState endState)
    {
        // Events arriving while processing is disallowed are dropped, not queued, so the dialog
        // never sees them.
        if (allowEventProcessing)
        {
            // Events are backslash-separated tokens. For example "ALLOCATE_OFFICER\2\Park" gives
            // ["ALLOCATE_OFFICER","2","Park"]. Empty segments are removed, so a doubled separator
            // does not shift token indices.
            string[] tokens = ev.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            ProcessEvent(tokens, endState);
        }
    }

    /// <summary>
    /// Tells the modal handler to destroy it's current dialog
    /// </summary>
    public void DismissCurrentDialog()
    {
        // Cleared first so that Create works again even when no dialog is open.
        processingEvent = false;
        // Re-enables the board drag that CreateDialog disabled. This runs even with no dialog
        // open.
        UI.Instance.GameplayScreen.EnableEvidenceBoardDrag();
        if (cachedDialog != null)
        {
            var dialog = cachedDialog.GetComponent<AbstractModalDialog>();
            if (dialog)
            {
                dialog.Close();
            }
        }
        // Cleared whether or not the object had an AbstractModalDialog. Closing and destroying the
        // object is left to Close.
        cachedDialog = null;
    }

    /// <summary>
    /// Allows or disallows the ModalDialogHandler to continue to process
    /// event updates. When disabled, the routing would stay static until
    /// re-enabled.
    /// </summary>
    /// <param name="state"></param>
    public void AllowEventProcessing(bool state)
    {
        allowEventProcessing = state;
    }
    #endregion

    /// <summary>
    /// Show the escort van dialog modal.
    /// This is open outside the normal routine due to requiring user interaction.
    /// </summary>
    public void ShowEscortVanDialog(Action onEscort, Action onLeave)
    {
        // These dialogs are opened directly rather than from a phase. An open dialog blocks them
        // silently, and onEscort and onLeave are then never bound.
        if(cachedDialog == null)
        {
            CreateDialog<EscortVanDialog>(escortVanDialog, UI.Instance.GameState.CurrentState);
            var dialog = cachedDialog.GetComponent<EscortVanDialog>();
            dialog.Init(onEscort, onLeave);
        }
    }

    /// <summary>
    /// Shows the upgrade cop stat dialog.
    /// </summary>
    public void ShowUpgradeCopStatDialog()
    {
        if (cachedDialog == null)
        {
            CreateDialog<UpgradeCopStatDialog>(upgradeCopStatDialog, UI.Instance.GameState.CurrentState);
        }
    }

    /// <summary>
    /// Shows the upgrade kinney dialog.
    /// </summary>
    public void ShowUpgradeKinneyDialog()
    {
        if (cachedDialog == null)
        {
            CreateDialog<TransferKinneyDialog>(upgradeKinneyDialog, UI.Instance.GameState.CurrentState);
        }
    }

    /// <summary>
    /// Tells any dialog runner to activate a drag mask.
    /// This is called when a card is being dragged.
    /// </summary>
    public void ActivateHighlight()
    {
        if (cachedDialog)
        {
            var highlightable = cachedDialog.GetComponent<IDragHighlightable>();
            if (highlightable != null)
            {
                highlightable.ActivateHighlight();
            }
        }
    }

    /// <summary>
    /// Disable the mask highlight.
    /// This is called when a dragging of cards is stopped.
    /// </summary>
    public void DeactivateHighlight()
    {
        if (cachedDialog)
        {
            var highlightable = cachedDialog.GetComponent<IDragHighlightable>();
            if (highlightable != null)
            {
                highlightable.DeactivateHighlight();
            }
        }
    }

    /// <summary>
    /// Replaces cachedDialog without closing the old one, so callers must dismiss first or check
    /// that none is open.
    /// </summary>
    private void CreateDialog<T>(GameObject prefab, GameState state)
        where T : AbstractModalDialog
    {
        cachedDialog = Instantiate(prefab);
        if (cachedDialog)
        {
            var transform = cachedDialog.transform as RectTransform;
            // worldPositionStays is false so the dialog keeps its prefab layout under this canvas,
            // not its world position.
            transform.SetParent(RectTransform, false);
            var dialog = cachedDialog.GetComponent<T>();
            if (dialog)
            {
                dialog.Create(state);
            }
            if (!allowEventProcessing)
            {
                // disable the cached dialog if we don't want it to take any immediate effect
                cachedDialog.SetActive(false);
            }
        }
        // Set even when Instantiate produced nothing, which blocks further Create calls until
        // DismissCurrentDialog.
        processingEvent = true;
        UI.Instance.GameplayScreen.DisableEvidenceBoardDrag();
    }

    #region Private Methods
    private void ProcessEvent(string[] tokens, GameState endState)
    {
        if (cachedDialog)
        {
            var dialog = cachedDialog.GetComponent<AbstractModalDialog>();
            if (dialog)
            {
                dialog.ProcessEvent(tokens, endState);
            }
        }
    }
    #endregion
}
