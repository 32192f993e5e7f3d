/*
 * Serves as the shared entry point to the UI: Awake stores the instance in a static field read
 * through Instance, so other code can reach the flow, screen and popup managers, the gameplay
 * screen, the assets and the game state. Also holds the target transforms that cards move to, and
 * dialog flags read from the gameplay screen's handlers.
 */
using GaldaTec.RulesEngine;
using Precinct;
using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The main UI holder, reaches all UI classes and holds shared resources
/// </summary>
public class UI : MonoBehaviour
{
    [SerializeField]
    private FlowMan flowMan = null;
    [SerializeField]
    private FEScreenMan screenMan = null;
    [SerializeField]
    private FEPopupMan popupMan = null;

    [SerializeField]
    private GameplayScreen gameplayScreen = null;
    [SerializeField]
    private UIAssetManager assets = null;
    [SerializeField]
    private UnityGameState unityGameState = null;

    // the places the cards translate to when pressed
    [SerializeField]
    private RectTransform drawnEventCardTransform = null;
    [SerializeField]
    private RectTransform drawnPoliceCardTransform = null;
    [SerializeField]
    private RectTransform openPlayerHandTransform = null;
    [SerializeField]
    private RectTransform selectedPlayerCardTransform = null;
    [SerializeField]
    private RectTransform openCharacterCardTransform = null;

    private RectTransform rectTransform = null;

    // there should only be one instance of the UI
    private static UI instance = null;

    public FlowMan FlowMan { get { return this.flowMan; } }
    public FEScreenMan ScreenMan { get { return this.screenMan; } }
    public FEPopupMan PopupMan { get { return this.popupMan; } }
    public GameplayScreen GameplayScreen { get { return this.gameplayScreen; } }
    public UIAssetManager Assets { get { return this.assets; } }

    public UnityGameState GameState { get { return this.unityGameState; } }

    /// <summary>
    /// These flags read the gameplay screen's handlers on each call, so gameplayScreen has to be
    /// assigned.
    /// </summary>
    public bool ModalDialogIsActive { get { return this.gameplayScreen.ModalDialogHandler.DialogIsActive; } }
    public bool AirSupportDialogIsActive { get { return this.gameplayScreen.AirSupportDialogHandler.DialogIsActive; } }
    public bool ModalOrAirSupportDialogIsActive
    {
        get { return this.ModalDialogIsActive || this.AirSupportDialogIsActive; }
    }

    public bool MainDialogIsActive { get { return this.gameplayScreen.MainDialogHandler.DialogIsActive; } }

    public Vector2 RectSize
    {
        get
        {
            // Uses ?? rather than Unity's bool conversion as RectTransform does; both getters
            // cache into the same field.
            this.rectTransform = this.rectTransform ?? GetComponent<RectTransform>();

            return this.rectTransform.rect.size;
        }
    }

    public Vector2 DrawnEventCardPosition
    {
        // Passes this object's RectTransform, so the point is given relative to the UI root rather
        // than the card target.
        get { return drawnEventCardTransform.GetLocalPointInRectangle(this.RectTransform); }
    }

    public Vector2 DrawnPoliceCardPosition
    {
        get { return drawnPoliceCardTransform.GetLocalPointInRectangle(this.RectTransform); }
    }

    public RectTransform OpenPlayerHandTransform { get { return this.openPlayerHandTransform; } }
    public RectTransform SelectedPlayerCardTransform { get { return this.selectedPlayerCardTransform; } }
    public RectTransform OpenCharacterCardTransform { get { return this.openCharacterCardTransform; } }

    public RectTransform RectTransform
    {
        get
        {
            if (!this.rectTransform)
                this.rectTransform = GetComponent<RectTransform>();

            return this.rectTransform;
        }
    }

    public static UI Instance { get { return instance; } }

    void Awake()
    {
        // Whichever UI runs Awake last becomes the instance; Instance is null until one has run.
        instance = this;
        // Keeps the device screen from dimming or sleeping during play.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
}
