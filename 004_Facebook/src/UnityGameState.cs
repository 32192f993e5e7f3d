using System;
using System.Collections.Generic;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using UnityEngine;

/// <summary>
/// The scene's side of the game. It holds the command the UI has chosen until the client takes it,
/// keeps the states the client sends, and passes states and events on to the GameplayScreen. It
/// also answers the board's questions about vehicles, officers and punks to reroll, and gives the
/// unit actions their speeds.
/// </summary>
public class UnityGameState : MonoBehaviour, UnityGameAction.IBehaviour
{
    /// <summary>
    /// Name of the escort van's vehicle object; FindVehicle knows it by this name.
    /// </summary>
    public const string EscortVanName = "Escort Van";
    /// <summary>
    /// An object holding the active officers of a location is named this prefix plus the location's
    /// name.
    /// </summary>
    public const string OfficersActivePrefix = "OfficersActive_";

    private const string CarTheftName = "Car Theft";
    private const string SupportVehicleName = "supportVehicle";

    // The rules take these reroll patterns only. Each is indexed by the picked placement positions
    // as bits, the first placement being bit 0, so the first and third give "31".
    private static readonly string[] RerollPatterns = { string.Empty, "1", "2", "12", "3", "31", "23", "123" };
    private const int RerollablePlacements = 3;

    [SerializeField]
    [Header("Unit Movement")]
    private float driveSpeed = 4f;
    [SerializeField]
    private float turnSpeed = 2f;
    [SerializeField]
    private float turnRadius = 2f;
    [SerializeField]
    private float turnSlowScale = 0.5f;
    [SerializeField]
    private float uTurnSpeed = 1f;
    [SerializeField]
    private float uTurnStartAngle = 45f;
    [SerializeField]
    private float angAdjustSpeed = 360f;
    [SerializeField]
    private float acceleration = 8f;
    [SerializeField]
    private float drivePitchShift = 0.5f;
    [SerializeField]
    private float flySpeed = 5f;
    [SerializeField]
    private float widgetSpeed = 600f;

    private string command = null;
    private GameState currentState = null;
    private GameState mostRecentState = null;
    private LocationManager locationManager = null;
    private readonly List<UnityGamePendingEvent> pendingEvents = new List<UnityGamePendingEvent>();

    private bool rerollPunksShown = false;
    // Positions in this turn's punk placements picked for a reroll.
    private readonly List<int> punksToReroll = new List<int>();

    private readonly Dictionary<Rect, string> debugDisplays = new Dictionary<Rect, string>();

    private string selectedVehicle = null;
    private string selectedMovement = null;

    public float DriveSpeed { get { return this.driveSpeed; } }
    public float TurnSpeed { get { return this.turnSpeed; } }
    public float TurnRadius { get { return this.turnRadius; } }
    public float TurnSlowScale { get { return this.turnSlowScale; } }
    public float UTurnSpeed { get { return this.uTurnSpeed; } }
    public float UTurnStartAngle { get { return this.uTurnStartAngle; } }
    public float AngAdjustSpeed { get { return this.angAdjustSpeed; } }
    public float Acceleration { get { return this.acceleration; } }
    public float DrivePitchShift { get { return this.drivePitchShift; } }
    public float FlySpeed { get { return this.flySpeed; } }
    public float WidgetSpeed { get { return this.widgetSpeed; } }

    /// <summary>
    /// The state the scene shows: the state that came with the last event shown.
    /// </summary>
    public GameState CurrentState { get { return this.currentState; } }
    /// <summary>
    /// The newest state the client has sent.
    /// </summary>
    public GameState MostRecentState { get { return this.mostRecentState; } }

    public GameplayScreen GameplayScreen { get { return UI.Instance.GameplayScreen; } }

    /// <summary>
    /// The board's locations. Unity's bool test treats a destroyed board as missing, so the lookup
    /// runs again after a scene reload.
    /// </summary>
    public LocationManager LocationManager
    {
        get
        {
            if (!this.locationManager)
                this.locationManager = FindObjectOfType<LocationManager>();

            return this.locationManager;
        }
    }

    /// <summary>
    /// Holds the command until the client takes it on its next frame. A later command set before
    /// then replaces it.
    /// </summary>
    public void SetCommand(string command)
    {
        this.command = command;
    }

    /// <summary>
    /// Hands the waiting command out once, then null until another is set.
    /// </summary>
    public string GetCommand()
    {
        string command = this.command;
        this.command = null;
        return command;
    }

    /// <summary>
    /// The command is set when an event whose first token is triggerEvent arrives, once. For
    /// example "PHASE" sends it on the next phase change.
    /// </summary>
    public void AddPendingCommand(string triggerEvent, string command)
    {
        this.pendingEvents.Add(new UnityGamePendingEvent(triggerEvent, tokens => SetCommand(command)));
    }

    /// <summary>
    /// A completely new state, from a new or loaded game or a full refresh.
    /// </summary>
    public void Create(GameState state)
    {
        this.currentState = state;
        this.mostRecentState = state;
        this.GameplayScreen.Create(state);
    }

    public void YourTeamIs(string team)
    {
        this.GameplayScreen.YourTeamIs(team);
    }

    /// <summary>
    /// An event arrives with the client's state after it. The commands waiting for it are set on
    /// arrival; then the event is shown.
    /// </summary>
    public void ProcessEvent(string ev, GameState state)
    {
        this.mostRecentState = state;

        string[] tokens = ev.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length > 0)
        {
            foreach (UnityGamePendingEvent pending in this.pendingEvents.ToArray())
                pending.Event(tokens);
            this.pendingEvents.RemoveAll(pending => pending.IsComplete);

            // Another player's chat lights the chat highlights until the chat window is opened.
            if (tokens[0] == "CHAT" && tokens.Length > 1 && tokens[1] != "player" + this.GameplayScreen.MyTeam)
                SetChatHighlightsActive(true);
        }

        ShowEvent(ev, state);
    }

    /// <summary>
    /// The scene shows the event: its state becomes the current one and the screen's widgets and
    /// dialogs follow it.
    /// </summary>
    private void ShowEvent(string ev, GameState state)
    {
        this.currentState = state;
        this.GameplayScreen.ProcessEvent(ev, state);
    }

    /// <summary>
    /// The street a vehicle stands on: a player's car by player ID, the support vehicle, the car
    /// theft or the escort van. Null when the vehicle is not on the board.
    /// </summary>
    public string FindVehicle(Database state, string playerName)
    {
        Row game = state["game"].First();
        Row street;
        switch (playerName)
        {
            case CarTheftName:
                street = game.Get<Row>("specialCarTheftLocation");
                break;
            case EscortVanName:
                street = game.Get<Row>("specialEscortVanLocation");
                break;
            case SupportVehicleName:
                street = game.Get<Row>("supportVehicle");
                break;
            default:
                Row player = state["players"].Where("playerID", playerName).First();
                street = player != null ? player.Get<Row>("street") : null;
                break;
        }

        return street != null ? (string)street.Get<Text>("name") : null;
    }

    /// <summary>
    /// A patrol car is a player's car, named by the player's ID.
    /// </summary>
    public bool IsPatrolCar(GameObject vehicle)
    {
        return vehicle != null && this.mostRecentState.state["players"].Where("playerID", vehicle.name).First() != null;
    }

    /// <summary>
    /// The player picked a vehicle on the board: a player's ID, or "supportVehicle".
    /// </summary>
    public void ClickedOnVehicleIcon(string vehicle)
    {
        this.selectedVehicle = vehicle;
    }

    /// <summary>
    /// A dragged vehicle is over (true) or has left (false) the movement bucket of that name.
    /// </summary>
    public void MovementSelected(string movement, bool selected)
    {
        if (selected)
            this.selectedMovement = movement;
        else if (this.selectedMovement == movement)
            this.selectedMovement = null;
    }

    /// <summary>
    /// Where an officer is sent while officer assistance is being chosen. Null or empty when it has
    /// not been sent or in any other phase.
    /// </summary>
    public string GetOfficerAssistanceLocation(Database state, int officerIndex)
    {
        Row game = state["game"].First();
        if ((string)game.Get<Text>("phase") != "officerAssistance")
            return null;

        return game.Get<Text>("officerAssistanceDestination_" + officerIndex);
    }

    /// <summary>
    /// The first live officer shown at the location: where it is sent while officer assistance is
    /// chosen, otherwise where it stands. An empty name means the reserve. -1 when there is none.
    /// </summary>
    public int GetOfficerIndexForLocation(string locationName)
    {
        Database state = this.currentState.state;
        foreach (Row officer in state["officers"].Where("status", "alive").Get())
        {
            int officerIndex = (int)(float)officer.Get<Number>("index");
            string location = GetOfficerAssistanceLocation(state, officerIndex);
            if (string.IsNullOrEmpty(location))
            {
                Row locationRow = officer.Get<Row>("location");
                location = locationRow != null ? (string)locationRow.Get<Text>("name") : string.Empty;
            }

            if (location == locationName)
                return officerIndex;
        }

        return -1;
    }

    /// <summary>
    /// A dialog opens that rerolls this turn's punk placements, and earlier picks are dropped. The
    /// city knowledge choice asks for its hood at once, so its punks show now. Air support shows
    /// them once its card is played (ShowRerollablePunks).
    /// </summary>
    public void NewAirSupportFirstDialog()
    {
        this.punksToReroll.Clear();
        this.rerollPunksShown = (string)this.currentState.state["game"].First().Get<Text>("phase") == "cityknowledge_choice";
    }

    public void ShowRerollablePunks()
    {
        this.rerollPunksShown = true;
    }

    public void HideRerollablePunks()
    {
        this.rerollPunksShown = false;
        this.punksToReroll.Clear();
    }

    /// <summary>
    /// The city knowledge reroll is chosen or declined, so its punks are no longer offered.
    /// </summary>
    public void CityKnowledgeChoiceMade()
    {
        HideRerollablePunks();
    }

    /// <summary>
    /// True while rerollable punks are shown and the hood still has a punk placed this turn that
    /// is not yet picked.
    /// </summary>
    public bool IsDisplayingRerollPunksAtLocation(int hood)
    {
        return this.rerollPunksShown && RerollablePunkAt(hood) >= 0;
    }

    /// <summary>
    /// Picks a punk placed at the hood this turn for the reroll. It leaves the board only when the
    /// command comes back.
    /// </summary>
    public void FakeRemovePunk(int hood)
    {
        int position = RerollablePunkAt(hood);
        if (position >= 0)
            this.punksToReroll.Add(position);
    }

    /// <summary>
    /// The picked placements as the reroll command names them, for example "12". Empty when none
    /// are picked.
    /// </summary>
    public string GetPunksToReroll()
    {
        int picked = 0;
        foreach (int position in this.punksToReroll)
            picked |= 1 << position;

        return RerollPatterns[picked];
    }

    /// <summary>
    /// Position in this turn's punk placements of the first punk at the hood not yet picked, or -1.
    /// Only the first placements can be rerolled.
    /// </summary>
    private int RerollablePunkAt(int hood)
    {
        List<Number> placements = (List<Number>)this.currentState.state["game"].First().Get<Group<Number>>("recentPunkPlacement");
        for (int position = 0; position < placements.Count && position < RerollablePlacements; position++)
        {
            if ((int)(float)placements[position] == hood && !this.punksToReroll.Contains(position))
                return position;
        }

        return -1;
    }

    public void SetChatHighlightsActive(bool active)
    {
        foreach (ChatHighlight highlight in this.GameplayScreen.GetComponentsInChildren<ChatHighlight>(true))
            highlight.gameObject.SetActive(active);
    }

    /// <summary>
    /// Shows the text in the rect until it is set again; null removes it.
    /// </summary>
    public void AddDebugDisplay(Rect rect, string text)
    {
        if (text == null)
            this.debugDisplays.Remove(rect);
        else
            this.debugDisplays[rect] = text;
    }

    void OnGUI()
    {
        foreach (KeyValuePair<Rect, string> display in this.debugDisplays)
            GUI.Box(display.Key, display.Value);
    }
}
