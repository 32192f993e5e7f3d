/*
 * Owns the single dialog shown in the gameplay screen's main slot. It builds one of three
 * main-dialog prefabs or the gas-leak test prefab under its own RectTransform and keeps it in
 * cachedDialog. It then forwards event strings and card or token actions to whichever component
 * that instance carries. Creation raises OnMainDialogToggle or OnGasLeakDialogToggle with true,
 * and DismissCurrentDialog raises the matching one with false before destroying the instance. The
 * processingEvent flag is set once a main dialog initialises and cleared on dismissal; while it is
 * set, the phase-driven Create ignores calls.
 */
using GaldaTec.RulesEngine;
using UnityEngine;
using System;

public class MainDialogHandler : MonoBehaviour {

  public delegate void DialogEventDelegate(GameObject dialog, bool active);
  public event DialogEventDelegate OnMainDialogToggle;
  public event DialogEventDelegate OnGasLeakDialogToggle;

  [Header("Main Dialogs")]
  [SerializeField] private GameObject handleEmergencyDialog;
  [SerializeField] private GameObject bustPunksDialog;
  [SerializeField] private GameObject investigateDialog;

  [SerializeField]
  [Header("Misc Dialogs")]
  private GameObject testForGasLeakExplosionDialog;

  /// <summary>
  /// True from a successful Create&lt;T&gt; until DismissCurrentDialog; while set,
  /// Create(GameState) returns without touching the current dialog.
  /// </summary>
  private bool processingEvent;
  /// <summary>
  /// The one live dialog instance; the Build methods create nothing while this is non-null, whereas
  /// Create(GameState) destroys it and builds anew.
  /// </summary>
  private GameObject cachedDialog;

  RectTransform rectTransform;
  RectTransform RectTransform {
    get {
      // The cast runs once and is cached; Unity's implicit bool check also redoes it if the cached
      // reference reads as destroyed.
      if(!rectTransform) {
        rectTransform = transform as RectTransform;
      }
      return rectTransform;
    }
  }

  public bool DialogIsActive {
    get {
      // Uses Unity's overloaded equality, and cachedDialog is not cleared on dismissal, so this
      // turns false only once the deferred Destroy has completed.
      return cachedDialog != null;
    }
  }

  void OnDisable() {
    // Destroying the dialog and re-enabling the other handlers here means neither is left behind
    // when this component is disabled.
    DismissCurrentDialog();
  }

  public void BuildBustPunksScreenIfNecessary(GameState state) {
    if (cachedDialog == null) {
      Create<BustPunksDialog>(bustPunksDialog, state);
    }
  }

  public void BuildEmergencyScreenIfNecessary(GameState state) {
    if (cachedDialog == null) {
      Create<HandleEmergencyDialog>(handleEmergencyDialog, state);
    }
  }

  /// <summary>
  /// Returns cachedDialog, so if any dialog was already shown, that dialog comes back, whatever its
  /// kind.
  /// </summary>
  public GameObject BuildTestForGasLeakExplosion(GameState state, int roll, TestForGasLeakExplosionDialog.Result result) {
    if (cachedDialog == null) {
      CreateTestForGasLeakExplosion(state, roll, result);
    }

    return cachedDialog;
  }

  public void DismissCurrentDialog() {
    // Cleared even when no dialog exists, so the next Create(GameState) always proceeds.
    processingEvent = false;

    if (cachedDialog) {
      TestForGasLeakExplosionDialog testForGasLeakExplosion = cachedDialog.GetComponent<TestForGasLeakExplosionDialog>();

      // The off event matches the on event raised at creation: gas-leak instances report through
      // OnGasLeakDialogToggle, all others through OnMainDialogToggle.
      if (testForGasLeakExplosion != null) {
        if (OnGasLeakDialogToggle != null) {
          OnGasLeakDialogToggle(cachedDialog, false);
        }
      } else if (OnMainDialogToggle != null) {
        OnMainDialogToggle(cachedDialog, false);
      }

      Destroy(cachedDialog);
    }

    // These run whether or not a dialog existed, closing player hands and letting the air-support
    // and modal handlers process events again.
    UI.Instance.GameplayScreen.AllPlayersWidget.CloseAllHands();
    UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(true);
    UI.Instance.GameplayScreen.ModalDialogHandler.AllowEventProcessing(true);
  }

  public void Create(GameState state) {
    if (processingEvent)
      return;

    if (cachedDialog != null) {
      Destroy(cachedDialog);
    }

    // Reads the text field phase from the first row of the game query; any phase other than the
    // three below creates no new dialog.
    string phase = (string)((HardCore.Blackboard.Query)state.state["game"]).First().Get<HardCore.Blackboard.Text>("phase");
    switch (phase) {
      case "bustpunks":
        Create<BustPunksDialog>(bustPunksDialog, state);
        break;

      case "emergency":
      Create<HandleEmergencyDialog>(handleEmergencyDialog, state);
        break;

      case "investigate":
        Create<InvestigationDeckDialog>(investigateDialog, state);
        break;
    }
  }

  public void ProcessEvent(string ev, GameState endState) {
    // Backslash-separated with empty parts dropped, so DIE_ROLL\4\gasleak becomes DIE_ROLL, 4 and
    // gasleak, and a doubled backslash adds no empty token.
    string[] tokens = ev.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

    // Both component checks run, so the tokens reach whichever dialog type is present; with no
    // dialog the event is dropped.
    if (cachedDialog) {
      AbstractMainDialog mainDialog = cachedDialog.GetComponent<AbstractMainDialog>();
      if (mainDialog) { // will be null for screens which are not mainDialog
        mainDialog.ProcessEvent(tokens, endState);
      }

      TestForGasLeakExplosionDialog gasLeakDialog = cachedDialog.GetComponent<TestForGasLeakExplosionDialog>();
      if (gasLeakDialog != null) {
        gasLeakDialog.ProcessEvent(tokens, endState);
      }
    }
  }

  #region cachedDialog functions that send the message on (we don't know what kind of dialog it is at this stage)

  public void RemoveMainDialogPoliceCard(PlayerPoliceCard card) {
    if (cachedDialog) {
      AbstractMainDialog mainDialog = cachedDialog.GetComponent<AbstractMainDialog>();
      if (mainDialog) { // will be null for screens which are not mainDialog
        mainDialog.RemovePoliceCard(card);
      }
    }
  }

  public void ActivateMainDialogDropTarget() {
    if (cachedDialog) {
      AbstractMainDialog mainDialog = cachedDialog.GetComponent<AbstractMainDialog>();
      if (mainDialog) { // will be null for screens which are not mainDialog
        mainDialog.ActivateDropTarget();
      }
    }
  }

  public void DeactivateMainDialogDropTarget() {
    if (cachedDialog) {
      AbstractMainDialog mainDialog = cachedDialog.GetComponent<AbstractMainDialog>();
      if (mainDialog) { // will be null for screens which are not mainDialog
        mainDialog.DeactivateDropTarget();
      }
    }
  }

  public void RemoveDonut() {
    if (cachedDialog) {
      AbstractMainDialog mainDialog = cachedDialog.GetComponent<AbstractMainDialog>();
      if (mainDialog) { // will be null for screens which are not mainDialog
        mainDialog.RemoveDonut();
      }
    }
  }

  public void RemoveOfficer() {
    if (cachedDialog) {
      AbstractMainDialog mainDialog = cachedDialog.GetComponent<AbstractMainDialog>();
      if (mainDialog) { // will be null for screens which are not mainDialog
        mainDialog.RemoveOfficer();
      }
    }
  }

  public void RemoveSwat() {
    if (cachedDialog) {
      AbstractMainDialog mainDialog = cachedDialog.GetComponent<AbstractMainDialog>();
      if (mainDialog) { // will be null for screens which are not mainDialog
        mainDialog.RemoveSwat();
      }
    }
  }

  /// <summary>
  /// Like the other forwarders, this one checks for a missing AbstractMainDialog component.
  /// </summary>
  public void EnableActionButtons() {
    if (cachedDialog != null) {
      AbstractMainDialog mainDialog = cachedDialog.GetComponent<AbstractMainDialog>();
      if (mainDialog) { // will be null for screens which are not mainDialog
        mainDialog.EnableActionButtons();
      }
    }
  }

  #endregion cachedDialog functions that send the message on (we don't know what kind of dialog it is at this stage)

  #region Create Functions

  /// <summary>
  /// The prefab root must be a RectTransform, since rt is used without a null check.
  /// </summary>
  void Create<T>(GameObject prefab, GameState state) where T : AbstractMainDialog {
    cachedDialog = Instantiate(prefab);

    RectTransform rt = cachedDialog.transform as RectTransform;
    // With worldPositionStays false, the prefab keeps its local anchors and offsets relative to
    // this handler.
    rt.SetParent(RectTransform, false);

    T mainDialog = cachedDialog.GetComponent<T>();
    // processingEvent is set only when the expected component is found, yet the toggle event below
    // fires either way.
    if (mainDialog) {
      mainDialog.Create(state);
      processingEvent = true;
    }

    if (OnMainDialogToggle != null) {
      OnMainDialogToggle(cachedDialog, true);
    }
  }

  GameObject CreateTestForGasLeakExplosion(GameState state, int roll, TestForGasLeakExplosionDialog.Result result) {
    // Parents the instance the same way as Create<T>, but configures it through SetInfo with the
    // roll and preset result and leaves processingEvent unchanged.
    cachedDialog = Instantiate(testForGasLeakExplosionDialog);

    RectTransform rt = cachedDialog.transform as RectTransform;
    rt.SetParent(RectTransform, false);

    TestForGasLeakExplosionDialog dialog = cachedDialog.GetComponent<TestForGasLeakExplosionDialog>();
    GameObject testForGasLeakExplosion = null;
    if (dialog != null) {
      dialog.SetInfo(state, UI.Instance.GameplayScreen.AirSupportDialogHandler, roll, result);
      testForGasLeakExplosion = dialog.gameObject;
    }

    if (OnGasLeakDialogToggle != null) {
      OnGasLeakDialogToggle(cachedDialog, true);
    }

    // Null when the prefab lacks the component; BuildTestForGasLeakExplosion does not use this
    // value and returns cachedDialog instead.
    return testForGasLeakExplosion;
  }

  #endregion Create Functions
}
