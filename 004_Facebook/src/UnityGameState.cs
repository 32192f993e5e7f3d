using System;
using System.Collections.Generic;
using System.Linq;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using UnityEngine;

/// <summary>
/// The scene's side of the game. It holds the command the UI has chosen until the client takes it,
/// keeps the states the client sends, and shows the events one after another: each becomes queued
/// game events (vehicles driving along the board, panels) that run frame by frame, and then passes
/// to the GameplayScreen with the scene's own state. It also answers the board's questions about
/// vehicles, officers and punks to reroll, turns the player's movement choices into commands, and
/// gives the unit actions their speeds.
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
    private const string JailBreakName = "Jail Break";
    private const string SupportVehicleName = "supportVehicle";
    // The online client sends this before each batch of events; it is no event of the rules.
    private const string EmptyEvent = "empty";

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
    private GameplayCameraController cameraController = null;
    private UgiSelection ugiSelection = null;
    private readonly List<UnityGamePendingEvent> pendingEvents = new List<UnityGamePendingEvent>();

    // The events still to run or running, in the order they were queued.
    private readonly List<UnityGameEvent> events = new List<UnityGameEvent>();
    private UnityGameEvent.Drive lastDrive = null;
    private bool presenting = false;
    private bool batchOpened = false;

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
    /// The state the scene shows: its own copy of the client's state, which each event changes as
    /// it is shown.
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

    private GameplayCameraController CameraController
    {
        get
        {
            if (!this.cameraController)
                this.cameraController = FindObjectOfType<GameplayCameraController>();

            return this.cameraController;
        }
    }

    private UgiSelection UgiSelection
    {
        get
        {
            if (!this.ugiSelection)
                this.ugiSelection = FindObjectOfType<UgiSelection>();

            return this.ugiSelection;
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
    /// A completely new state, from a new or loaded game or a full refresh. Events under way end
    /// where they were going, those still waiting are dropped, and the vehicles stand where the
    /// new state puts them.
    /// </summary>
    public void Create(GameState state)
    {
        foreach (UnityGameEvent ev in this.events.Where(ev => ev.IsStarted).ToArray())
        {
            ev.End();
            EventEnded(ev);
        }
        this.events.Clear();

        this.currentState = CopyOf(state);
        this.mostRecentState = state;

        foreach (string vehicle in VehicleNames(this.currentState.state))
        {
            GameObject target = FindVehicleObject(vehicle);
            string street = FindVehicle(this.currentState.state, vehicle);
            if (target != null && street != null)
                new UnityGameEvent.Teleport(this, this.currentState, this.LocationManager, target, street).End();
        }

        this.GameplayScreen.Create(this.currentState);
    }

    /// <summary>
    /// The scene's own copy of a state, read by the state's own custodian so that its rows refer to
    /// the same static data.
    /// </summary>
    private static GameState CopyOf(GameState state)
    {
        GameState copy = new GameState(state.Custodian, state.Processor, state.staticData);
        copy.FullPartialStateFromServer(state.FullSerialize());
        return copy;
    }

    public void YourTeamIs(string team)
    {
        this.GameplayScreen.YourTeamIs(team);
    }

    /// <summary>
    /// An event arrives with the client's state after all the events of its batch. The commands
    /// waiting for it are set on arrival; then the event is queued to be shown.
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

        if (ev == EmptyEvent)
            this.batchOpened = true;
        else if (tokens.Length > 0)
            QueueEvent(ev, tokens);
    }

    /// <summary>
    /// The game events that show a rules event, in order: what moves on the board, the event's
    /// panel when the scene has one for it, and the event itself for the screen. A vehicle drives
    /// from where the scene's state still has it, so the event changes that state only after.
    /// </summary>
    private void QueueEvent(string ev, string[] tokens)
    {
        switch (tokens[0])
        {
            case "MOVE":
            case "MOVE_AND_CONTINUE":
                if (tokens.Length == 3)
                    QueueDrive(tokens[1], tokens[2], null);
                break;
            case "SUPPORT_MOVE":
            case "SUPPORT_MOVE_AND_CONTINUE":
                if (tokens.Length == 2)
                    QueueDrive(SupportVehicleName, tokens[1], null);
                break;
            case "ESCORT_TO":
                // The van follows the vehicle that escorts it, queued just before.
                if (tokens.Length == 2)
                    QueueDrive(EscortVanName, tokens[1], this.events.Contains(this.lastDrive) ? this.lastDrive : null);
                break;
            case "MOVE_CARTHEFT":
                if (tokens.Length == 2)
                    QueueDrive(CarTheftName, tokens[1], null);
                break;
            case "MOVE_JAILBREAK":
                if (tokens.Length == 2)
                    QueueDrive(JailBreakName, tokens[1], null);
                break;
            case "TELEPORT":
                GameObject target = tokens.Length == 3 ? FindVehicleObject(tokens[1]) : null;
                if (target != null)
                    this.events.Add(new UnityGameEvent.Teleport(this, this.currentState, this.LocationManager, target, tokens[2]));
                break;
        }

        UgiSelection.Data? ugiData = this.UgiSelection ? this.UgiSelection[tokens[0]] : null;
        if (ugiData.HasValue)
        {
            // The panel's texts are the event's values, each as the panel's data names it.
            Ugi.Display[] displays = tokens.Skip(1).Select(token => new Ugi.Display.String(ugiData.Value.GetLookupString(token) ?? token)).ToArray();
            this.events.Add(new UnityGameEvent.ShowUgi(this, this.currentState, this.GameplayScreen.RectTransform, ugiData.Value, displays));
        }

        this.events.Add(new UnityGameEvent.Callback(this, this.currentState, shown => ShowEvent(ev, tokens)));

        // After an action the camera resets its view, and what follows waits until it has.
        if (tokens[0] == "ACTION_ENDED" && this.CameraController)
        {
            GameplayCameraController cameraController = this.CameraController;
            this.events.Add(new UnityGameEvent.WaitFor(this, this.currentState, shown => cameraController.ActionEndedComplete));
        }
    }

    private void QueueDrive(string vehicle, string street, UnityGameEvent.Drive waitToStart)
    {
        GameObject target = FindVehicleObject(vehicle);
        if (target != null)
        {
            this.lastDrive = new UnityGameEvent.Drive(this, this.currentState, this.LocationManager, target, street, null, null, null, waitToStart);
            this.events.Add(this.lastDrive);
        }
    }

    /// <summary>
    /// The scene shows the event: it changes the scene's state, and the screen's widgets and
    /// dialogs follow it. When moving is over the camera looks at the current player's car.
    /// </summary>
    private void ShowEvent(string ev, string[] tokens)
    {
        this.currentState.ProcessEvent(ev);
        this.GameplayScreen.ProcessEvent(ev, this.currentState);

        if (this.CameraController)
        {
            if (tokens[0] == "PHASE" && tokens.Length == 2 && tokens[1] == "action")
            {
                Row currentPlayer = this.currentState.state["game"].First().Get<Row>("currentPlayer");
                this.CameraController.MovementEnded(this, FindVehicleObject((string)currentPlayer.Get<Text>("playerID")));
            }
            else if (tokens[0] == "ACTION_ENDED")
            {
                this.CameraController.ActionEnded(this);
            }
        }
    }

    /// <summary>
    /// Runs the queue: an event starts once no earlier event still running blocks it, and those
    /// after it wait their turn; finished events leave the queue. The flow is told when showing
    /// starts and ends, and when a batch brought nothing to show.
    /// </summary>
    void Update()
    {
        if (this.batchOpened)
        {
            this.batchOpened = false;
            if (this.events.Count == 0)
                UI.Instance.FlowMan.NoEvents();
        }

        for (int i = 0; i < this.events.Count; i++)
        {
            UnityGameEvent ev = this.events[i];
            if (!ev.IsStarted)
            {
                if (this.events.Take(i).Any(earlier => earlier.IsBlocking(ev)))
                    break;

                if (!this.presenting)
                {
                    this.presenting = true;
                    UI.Instance.FlowMan.StartPresentation();
                }

                ev.Start();
                if (this.CameraController)
                    this.CameraController.OnGameEventStarted(this, ev, this.events, this.mostRecentState);
            }

            ev.Update();
            if (ev.IsComplete)
            {
                this.events.RemoveAt(i--);
                EventEnded(ev);
            }
        }

        if (this.presenting && this.events.Count == 0)
        {
            this.presenting = false;
            UI.Instance.FlowMan.EndPresentation();
        }
    }

    private void EventEnded(UnityGameEvent ev)
    {
        if (this.CameraController)
            this.CameraController.OnGameEventEnded(this, ev, this.events, this.mostRecentState);
    }

    /// <summary>
    /// The street a vehicle stands on: a player's car by player ID, the support vehicle, the car
    /// theft, the jail break or the escort van. Null when the vehicle is not on the board.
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
            case JailBreakName:
                street = game.Get<Row>("specialJailbreakLocation");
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

    private static IEnumerable<string> VehicleNames(Database state)
    {
        foreach (Row player in state["players"].Get())
            yield return (string)player.Get<Text>("playerID");

        yield return SupportVehicleName;
        yield return CarTheftName;
        yield return JailBreakName;
        yield return EscortVanName;
    }

    /// <summary>
    /// A vehicle's object is the board's child of the vehicle's name. Null when there is no board
    /// or no such vehicle on it.
    /// </summary>
    private GameObject FindVehicleObject(string vehicle)
    {
        if (!this.LocationManager)
            return null;

        Transform found = this.LocationManager.transform.FindChild(vehicle);
        return found != null ? found.gameObject : null;
    }

    /// <summary>
    /// A patrol car is a player's car, named by the player's ID.
    /// </summary>
    public bool IsPatrolCar(GameObject vehicle)
    {
        return vehicle != null && this.mostRecentState.state["players"].Where("playerID", vehicle.name).First() != null;
    }

    /// <summary>
    /// The player picked a vehicle on the board: a player's ID, or "supportVehicle". An option that
    /// commands on select, choosing a player for request assistance, is sent at once.
    /// </summary>
    public void ClickedOnVehicleIcon(string vehicle)
    {
        this.selectedVehicle = vehicle;

        GameOption option = CreateOption(vehicle);
        if (option != null && option.CommandOnSelect)
            SetAllowedCommand(option.Command(vehicle, null));
    }

    /// <summary>
    /// A dragged vehicle is over (true) or has left (false) the movement bucket of that name.
    /// Selecting the bucket it is already over, as the drop does, chooses that street.
    /// </summary>
    public void MovementSelected(string movement, bool selected)
    {
        if (selected && this.selectedMovement == movement)
            ChooseMovement(movement);
        else if (selected)
            this.selectedMovement = movement;
        else if (this.selectedMovement == movement)
            this.selectedMovement = null;
    }

    /// <summary>
    /// The picked vehicle, or else the current player's car, goes to the street. A vehicle that
    /// stands with the escort van is asked whether it takes the van along.
    /// </summary>
    private void ChooseMovement(string street)
    {
        Row game = this.mostRecentState.state["game"].First();
        string vehicle = this.selectedVehicle ?? (string)game.Get<Row>("currentPlayer").Get<Text>("playerID");
        this.selectedVehicle = null;

        MovementOption option = CreateOption(vehicle) as MovementOption;
        if (option == null || !option.SetMove(street))
            return;

        string escortVanStreet = EscortVanStreet(this.mostRecentState);
        string vehicleStreet = FindVehicle(this.mostRecentState.state, vehicle);
        if (option.AllowsEscort && escortVanStreet != null && vehicleStreet == escortVanStreet && street != vehicleStreet)
        {
            this.GameplayScreen.ModalDialogHandler.ShowEscortVanDialog(
                () => { option.Escort = true; SetAllowedCommand(option.Command(vehicle, street)); },
                () => SetAllowedCommand(option.Command(vehicle, street)));
        }
        else
        {
            SetAllowedCommand(option.Command(vehicle, street));
        }
    }

    /// <summary>
    /// What picking the vehicle offers in the newest state: choosing or unchoosing a player while
    /// request assistance is chosen, otherwise moving the support vehicle, the current player's car
    /// within its range, or another player's car one street by coordinating. Null for a vehicle
    /// not on the board.
    /// </summary>
    private GameOption CreateOption(string vehicle)
    {
        GameState state = this.mostRecentState;
        Row game = state.state["game"].First();

        if ((string)game.Get<Text>("phase") == "requestAssistance")
        {
            Row player = state.state["players"].Where("playerID", vehicle).First();
            List<Row> chosen = (List<Row>)game.Get<Group<Row>>("requestAssistancePlayers");
            if (chosen.Contains(player))
                return new RequestAssistanceUnchooseOption();
            return new RequestAssistanceChooseOption();
        }

        string street = FindVehicle(state.state, vehicle);
        if (street == null)
            return null;

        if (vehicle == SupportVehicleName)
            return new SupportMovementOption(Precinct.Helpers.PossibleMoves(state, street, (int)(float)game.Get<Number>("supportVehicleMovesLeft")), EscortVanStreet(state));
        if (vehicle == (string)game.Get<Row>("currentPlayer").Get<Text>("playerID"))
            return new PlayerMovementOption(Precinct.Helpers.PossibleMoves(state, street, Precinct.Helpers.GetRange(state)), EscortVanStreet(state));
        return new CoordinateOption(Precinct.Helpers.PossibleMoves(state, street, 1));
    }

    /// <summary>
    /// The escort van's street while the van is in play, otherwise null.
    /// </summary>
    private string EscortVanStreet(GameState state)
    {
        return Precinct.Helpers.IsSpecialEscortVan(state) ? FindVehicle(state.state, EscortVanName) : null;
    }

    /// <summary>
    /// The command is set only when the rules allow it.
    /// </summary>
    private void SetAllowedCommand(string command)
    {
        if (this.GameplayScreen.PleaseMayI(command))
            SetCommand(command);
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
