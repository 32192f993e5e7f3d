/*
 * Holds the gameplay widgets and dialog handlers, builds them from a game state and passes game
 * events on to them. Create uses the game row's "phase" to show either the choose-police screen or
 * the full layout, which DefaultCreate builds by setting the phase text, separating out one
 * player, reordering the rest and creating each widget. ProcessEvent passes each event to the
 * widgets and closes the choose-police screen once the phase moves on. The team set by YourTeamIs
 * picks the local player online and is sent with every PleaseMayI check. Two flags make the
 * three-mode popup show at most once after the begin-game popup, and both are cleared on disable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaTec.RulesEngine;
using Precinct;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This is the game UI that contains all the major widgets.
/// It does layout handling and passes most of the events along to the widgets.
/// </summary>
public class GameplayScreen : MonoBehaviour
{
    [SerializeField]
    private RectTransform iconHolder = null;

    [SerializeField]
    private GameObject chatButton = null;
    [SerializeField]
    private GameObject hostOptionsButton = null;

    [SerializeField]
    private ChoosePoliceScreen choosePoliceScreen = null;
    [SerializeField]
    private ReserveTokensWidget reserveTokensWidget = null;
    [SerializeField]
    private FailConditionsWidget failConditionsWidget = null;
    [SerializeField]
    private EvidenceBoardWidget evidenceBoardWidget = null;

    [SerializeField]
    private RectTransform phaseTargetRect = null;
    [SerializeField]
    private UnityEngine.UI.Text phaseText = null;

    [SerializeField]
    private AllPlayersWidget allPlayersWidget = null;
    [SerializeField]
    private PhaseButtonsWidget phaseButtonsWidget = null;

    [SerializeField]
    private MainDialogHandler mainDialogHandler = null;
    [SerializeField]
    private ModalDialogHandler modalDialogHandler = null;
    [SerializeField]
    private AirSupportDialogHandler airSupportDialogHandler = null;
    [SerializeField]
    private GameOverHandler gameOverHandler = null;

    [SerializeField]
    private DetailPopupHandler detailPopupHandler = null;
    [SerializeField]
    private ShuffleHandler shuffleHandler = null;

    [SerializeField]
    private GameObject beginGamePopup = null;
    [SerializeField]
    private GameObject threeModePopup = null;

    [SerializeField]
    [Header("Invitation Code")]
    private GameObject inviteCodeObject = null;
    [SerializeField]
    private UnityEngine.UI.Text inviteCodeText = null;

    /// <summary>
    /// Cached on first read of MayI, taken from the first Precinct_UnityRender found in the scene.
    /// </summary>
    private Precinct_MayI mayI = null;
    private int myTeam = 0;
    private RectTransform rectTransform = null;

    private bool canShowThreeModePopup = false;
    private bool didShowThreeModePopup = false;

    public System.Action OnExitGame = null;

    public Precinct_MayI MayI
    {
        get
        {
            if (this.mayI == null)
                this.mayI = HelperExtensions.FindFirstSceneObject<Precinct_UnityRender>().MayI;
			return this.mayI;
        }
    }
    public int MyTeam { get { return this.myTeam; } } // 0 = lord, 1-6 = police, -1 = all
    /// <summary>
    /// Reads the game row's currentPlayer, removes "player" from its playerID and parses the rest,
    /// so "player3" gives 3; a failed parse gives 0, because TryParse writes 0 on failure.
    /// </summary>
    public int CurrentPlayerTeam
	{
		get
		{
			int playerNum = 0;
			Row currPlayer = UI.Instance.GameState.CurrentState.state["game"].First().Get<Row>("currentPlayer");
			string playerID = (string)(Text)currPlayer.Get("playerID");
            // Replace removes every "player" in the string, not only a leading one.
            playerID = playerID.Replace("player", string.Empty);
			int.TryParse(playerID, out playerNum);
			return playerNum;
		}
	}
    public RectTransform IconHolder { get { return this.iconHolder; } }

    public ChoosePoliceScreen ChoosePoliceScreen { get { return this.choosePoliceScreen; } }
    public ReserveTokensWidget ReserveTokensWidget { get { return this.reserveTokensWidget; } }
    public RectTransform PhaseTargetRect { get { return this.phaseTargetRect; } }
    public AllPlayersWidget AllPlayersWidget { get { return this.allPlayersWidget; } }
    public PhaseButtonsWidget PhaseButtonsWidget { get { return this.phaseButtonsWidget; } }
    public FailConditionsWidget FailConditionsWidget { get { return this.failConditionsWidget; } }
    public EvidenceBoardWidget EvidenceBoardWidget { get { return this.evidenceBoardWidget; } }
    public ModalDialogHandler ModalDialogHandler { get { return this.modalDialogHandler; } }
    public AirSupportDialogHandler AirSupportDialogHandler { get { return this.airSupportDialogHandler; } }
    public GameOverHandler GameOverHandler { get { return this.gameOverHandler; } }
    public MainDialogHandler MainDialogHandler { get { return this.mainDialogHandler; } }
    public DetailPopupHandler DetailPopupHandler { get { return this.detailPopupHandler; } }
    public ShuffleHandler ShuffleHandler { get { return this.shuffleHandler; } }

    public RectTransform RectTransform
    {
        get
        {
            // Uses Unity's bool conversion, so a destroyed component also counts as missing and is
            // fetched again.
            if (!this.rectTransform)
                this.rectTransform = GetComponent<RectTransform>();

            return this.rectTransform;
        }
    }

    public bool CanShowThreeModePopup
    {
        // True only between ShowBeginGamePopup arming the popup and ShowThreeModePopup showing it;
        // OnDisable clears both flags.
        get { return this.canShowThreeModePopup && !this.didShowThreeModePopup; }
    }

    public bool ThreeModePopupIsActive
    {
        get { return this.threeModePopup != null && this.threeModePopup.activeInHierarchy; }
    }

    /// <summary>
    /// Reads "primaryPhase", while Create and ProcessEvent branch on "phase".
    /// </summary>
    public string GetPhaseDisplayText(GameState state)
    {
        Row game = state.state["game"].First();
        string phase = game.Get<Text>("primaryPhase");
        return GetPhaseDisplayText(phase);
    }

    public string GetPhaseDisplayText(string primaryPhase)
    {
        // Only "move" is renamed, to "movement"; any other phase name is shown unchanged.
        switch (primaryPhase)
        {
            case "move":
                return "movement";
            default:
                return primaryPhase;
        }
    }

    public void SetPhaseText(string text)
    {
        // Upper-cased for display, so "movement" is shown as "MOVEMENT".
        this.phaseText.text = text.ToUpper();
    }

    void Start()
    {
        // Subscribes the flow manager's ExitGame here so that the Invoke in OnDisable reaches it.
        this.OnExitGame += UI.Instance.FlowMan.ExitGame;
    }

    void OnEnable()
    {
        bool isOnlineMode = UI.Instance.FlowMan.OnlineMode;
        this.chatButton.SetActive(isOnlineMode);
        // The host options button needs both online mode and a MyTeam equal to the Police team
        // value.
        this.hostOptionsButton.SetActive(isOnlineMode && UI.Instance.GameplayScreen.MyTeam == (int)Precinct.Team.Police);

        // The shuffle handler and both popups start hidden on every enable; the popups reappear
        // only through the Show methods.
        this.shuffleHandler.gameObject.SetActive(false);
        this.beginGamePopup.SetActive(false);
        this.threeModePopup.SetActive(false);
    }

    void OnDisable()
    {
        // Cleared so that the next session can show the three-mode popup again.
        this.canShowThreeModePopup = false;
        this.didShowThreeModePopup = false;

        this.OnExitGame.Invoke();
    }

    public void Create(GameState state)
    {
        Row game = state.state["game"].First();
        string phase = game.Get<Text>("phase");

        if (phase == "choosePolice")
        {
            this.choosePoliceScreen.SetActive(true);
            this.choosePoliceScreen.Create(state);
        }
        else
        {
            this.choosePoliceScreen.SetActive(false);
            DefaultCreate(state);
        }

        // only show invitation code if in online mode and has it
        if (UI.Instance.FlowMan.OnlineMode)
        {
            string licensePlate = UI.Instance.FlowMan.GetLicensePlate();

            // With an empty or null invitation code, inviteCodeObject keeps whatever active state
            // it had.
            if (!string.IsNullOrEmpty(licensePlate))
            {
                this.inviteCodeText.text = licensePlate.ToUpper();
                this.inviteCodeObject.SetActive(true);
            }
        }
        else // turn off when not online
        {
            this.inviteCodeObject.SetActive(false);
        }
    }

    public void ProcessEvent(string ev, GameState state)
    {
        // Splits on single backslashes and drops empty parts, so "a\b" and "a\\b" both give ["a",
        // "b"].
        string[] split = ev.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

        // The players widget and the choose-police screen get the split parts; the three dialog
        // handlers get the raw string.
        this.allPlayersWidget.ProcessEvent(split, state);
        this.mainDialogHandler.ProcessEvent(ev, state);
        this.modalDialogHandler.ProcessEvent(ev, state);

        Row game = state.state["game"].First();
        string phase = (string)(Text)game.Get("phase");
        this.airSupportDialogHandler.ProcessEvent(ev, state);
        // Once the phase is no longer "choosePolice" while that screen is still showing, the
        // screen is hidden and only the players widget is rebuilt from the state.
        if (phase == "choosePolice")
            this.choosePoliceScreen.ProcessEvent(split, state);
        else if (this.choosePoliceScreen.isActive)
        {
            this.choosePoliceScreen.SetActive(false);
            this.allPlayersWidget.Create(state);
        }
    }

    /// <summary>
    /// "ALL" maps to Team.None; any other text is parsed as a number, and text that fails to parse
    /// sets myTeam to 0.
    /// </summary>
    public void YourTeamIs(string team)
    {
        if (team == "ALL")
        {
            this.myTeam = (int)Precinct.Team.None;
        }
        else
        {
            int.TryParse(team, out this.myTeam);
        }
    }

    /// <summary>
    /// Reorders the list in place so the players whose IDs sort after the current player's come
    /// first, then those before it, each group in its original order. Example: current "player2"
    /// with others [player1, player3, player4] becomes [player3, player4, player1]. An ID equal to
    /// the current one goes in the later group.
    /// </summary>
    public void SortOtherPlayerList(List<Row> otherPlayers, Row currentPlayer)
    {
        List<Row> lessThan = new List<Row>();
        List<Row> greaterThan = new List<Row>();

        //assert player ids are alphabetical in order for the whole list
        string currPid = (string)(Text)currentPlayer.Get("playerID");
        foreach (Row player in otherPlayers)
        {
            string playerID = (string)(Text)player.Get("playerID");
            if (playerID.CompareTo(currPid) < 0)
                lessThan.Add(player);
            else
                greaterThan.Add(player);
        }

        // Emptied and refilled, not replaced, so the caller's own list holds the new order.
        otherPlayers.Clear();

        foreach (Row player in greaterThan)
            otherPlayers.Add(player);

        foreach (Row player in lessThan)
            otherPlayers.Add(player);

    }

    public void EnableEvidenceBoardDrag()
    {
        this.evidenceBoardWidget.EnableDrag();
    }

    public void DisableEvidenceBoardDrag()
    {
        this.evidenceBoardWidget.DisableDrag();
    }

    public void ShowBeginGamePopup()
    {
        this.beginGamePopup.SetActive(true);
        // Arms the three-mode popup so ShowThreeModePopup can show it.
        this.canShowThreeModePopup = true;
    }

    public void ShowThreeModePopup()
    {
        // Shows the popup at most once per enable, since the flag is cleared as it is shown.
        if (this.canShowThreeModePopup)
        {
            this.threeModePopup.SetActive(true);
            this.canShowThreeModePopup = false;
            this.didShowThreeModePopup = true;
        }
    }

    public Tuple<string, int> GetIdAndIndexForCard(Row cardInfo)
    {
        return this.allPlayersWidget.GetIdAndIndexForCard(cardInfo);
    }

    public Vector2 GetPlayerHandPosition(string policeId)
    {
        // Without a rect, positions come back in the modal dialog handler's space;
        // GetPlayerPortraitPosition and GetCardPosition use the same default.
        return GetPlayerHandPosition(policeId, this.modalDialogHandler.RectTransform);
    }

    public Vector2 GetPlayerHandPosition(string policeId, RectTransform rect)
    {
        return this.allPlayersWidget.GetPlayerHandPosition(policeId, rect);
    }

    public Vector2 GetPlayerPortraitPosition(string policeId)
    {
        return GetPlayerPortraitPosition(policeId, this.modalDialogHandler.RectTransform);
    }

    public Vector2 GetPlayerPortraitPosition(string policeId, RectTransform rect)
    {
        return this.allPlayersWidget.GetPlayerPortraitPosition(policeId, rect);
    }

    public Vector2 GetCardPosition(int cardIndex)
    {
        return GetCardPosition(cardIndex, this.modalDialogHandler.RectTransform);
    }

    public Vector2 GetCardPosition(int cardIndex, RectTransform rect)
    {
        return this.allPlayersWidget.GetCardPosition(cardIndex, rect);
    }

    /// <summary>
    /// Uses the current state
    /// <para>Will set the state to the command state if true</para>
    /// </summary>
    public bool PleaseMayI(string command)
    {
        // Checks against the game state's MostRecentState.
        return PleaseMayI(command, UI.Instance.GameState.MostRecentState);
    }

    /// <summary>
    /// Given a state, will call the actual state checker
    /// <para>Will set the state to the command state if true</para>
    /// </summary>
    public bool PleaseMayI(string command, GameState state)
    {
        // Always sends "A" and the local team with the command.
        return this.MayI.PleaseMayI("A", this.MyTeam, command, state);
    }

    /// <summary>
    /// Full layout for every phase except choosePolice; the list handling runs before the widgets
    /// are created in the order below.
    /// </summary>
    void DefaultCreate(GameState state)
    {
        string phaseText = GetPhaseDisplayText(state);
        SetPhaseText(phaseText);

        Row game = state.state["game"].First();
        List<Row> players = state.state["players"].Get();

        // CURRENT TEAM PLAYER IS SHOWN NOT IN THE LIST
        Row currentPlayer = null;
        // Online, the local player is the row whose number after "player" equals myTeam; int.Parse
        // throws if that part is not a number.
        if (UI.Instance.FlowMan.OnlineMode)
        {
            foreach (Row player in players)
            {
                string id = player.Get<Text>("playerID");
                id = id.Remove(0, "player".Length);
                int playerId = int.Parse(id);

                if (playerId == this.myTeam)
                {
                    currentPlayer = player;
                    break;
                }
            }

            players.Remove(currentPlayer);
        }
        else
        {
            // Offline, the player whose turn it is is taken out of the list, matched by Spuid.
            currentPlayer = game.Get<Row>("currentPlayer");

            Row playerRemove = players.Find(row => row.Spuid == currentPlayer.Spuid);
            players.Remove(playerRemove);
        }

        this.SortOtherPlayerList(players, currentPlayer);

        this.allPlayersWidget.Create(state);
        this.phaseButtonsWidget.Create(state);
        this.reserveTokensWidget.Create(state);
        this.failConditionsWidget.Create(game);
        this.evidenceBoardWidget.Create(game);
        this.mainDialogHandler.Create(state);
        this.modalDialogHandler.Create(state);
        this.airSupportDialogHandler.Create(state);
        this.gameOverHandler.Create(state);
    }
}
