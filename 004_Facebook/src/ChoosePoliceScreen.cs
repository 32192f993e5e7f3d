/*
 * Drives the police-selection screen: it rebuilds the per-player selected-character slots and the
 * draggable police choices from a game state, reacts to selection and phase events, and gates the
 * start button. Create reads the "players" and "UserData" tables, makes one
 * SelectedCharacterWidget per player, and links each PlayerSelectWidget's draggable to the player
 * who already picked one of its police. ProcessEvent plays choose or unchoose sounds and hides the
 * screen once the phase leaves "choosePolice". Hiding runs OnDisable, which raises
 * OnChoosePoliceToggle with false, shows the begin-game popup and clears the on-screen debug log
 * that DebugLog fills and OnGUI draws.
 */
using UnityEngine;
using System.Collections.Generic;
using GaldaTec.RulesEngine;
using HardCore;
using HardCore.Blackboard;

public class ChoosePoliceScreen : AbstractScreen {
    [SerializeField]
    private string chooseAudioId = string.Empty;
    [SerializeField]
    private string unchooseAudioId = string.Empty;
    [SerializeField]
    private GameObject chatButton;
    [SerializeField]
    private GameObject hostOptionsButton;
    [SerializeField] private PlayerSelectWidget[] playerSelectWidgets;
    [SerializeField] private RectTransform selectedCharacterWidget;
    [SerializeField] private GameObject selectedCharacterPrefab;
    [SerializeField] private UnityEngine.UI.Button startGameButton;
    [SerializeField] private CharacterCardWidget characterCard;

    private SelectedCharacterWidget[] selectedWidgets;

    public delegate void ChoosePoliceDelegate(ChoosePoliceScreen dialog, bool active);
    /// <summary>
    /// Raised with true from OnEnable and with false from OnDisable, passing this screen.
    /// </summary>
    public event ChoosePoliceDelegate OnChoosePoliceToggle;

    private UnityGameState gameState;
    private GameplayScreen gameplayScreen;

    /// <summary>
    /// Fractions of the screen size (x, y, width, height) for the debug log column, converted to
    /// pixels in OnGUI.
    /// </summary>
    private Rect choosePoliceLogRect = new Rect(0.55f, 0.1f,0.4f, 0.87f);
    List<string> choosePoliceLogs = new List<string>(); // entire scrolling window buffer
    private const int CHOOSE_POLICE_LOG_MAX = 30; // number of lines to store in window

    private void Start()
    {
        // Cached in Start, so Update, StartGame and ShowCharacterCard depend on these; OnEnable
        // reads UI.Instance directly because on first activation it runs before Start.
        gameState = UI.Instance.GameState;
        gameplayScreen = GetComponentInParent<GameplayScreen>();
    }

    void OnEnable() {
        bool onlineMode = UI.Instance.FlowMan.OnlineMode;
        chatButton.SetActive(onlineMode);
        // Host options appear only online and only when the local team is the Police team.
        hostOptionsButton.SetActive(onlineMode && UI.Instance.GameplayScreen.MyTeam == (int)Precinct.Team.Police);

        characterCard.gameObject.SetActive(false);

        if (OnChoosePoliceToggle != null)
        {
            OnChoosePoliceToggle(this, true);
        }
    }

    void OnDisable()
    {
        if (OnChoosePoliceToggle != null)
        {
            OnChoosePoliceToggle(this, false);
        }

        // Hiding the screen by any path, including a PHASE event or StartGame, brings up the
        // begin-game popup and empties the log buffer.
        UI.Instance.GameplayScreen.ShowBeginGamePopup();
        choosePoliceLogs.Clear();
    }

    void Update()
    {
        // Recomputed every frame, so this overrides any earlier EnableStartGameButton or
        // DisableStartGameButton call on the next Update.
        if (gameplayScreen.PleaseMayI(Precinct.Action.BEGIN_GAME))
        {
            startGameButton.interactable = true;
        }
        else
        {
            startGameButton.interactable = false;
        }
    }

        // logger live debug
    void OnGUI()
    {
        // The log is drawn only while an active Precinct_UnityRender is found in the scene.
        Precinct_UnityRender unityRender = HelperExtensions.FindFirstSceneObject<Precinct_UnityRender>();
        if (unityRender != null && unityRender.isActiveAndEnabled)
        {
            // Height 1080 gives 1080 * 0.87 / 30 = 31.32 px per line and a font size of
            // RoundToInt(15.66) = 16.
            float lineHeight = Screen.height * choosePoliceLogRect.height / CHOOSE_POLICE_LOG_MAX;
            Rect guiRect = new Rect(Screen.width * choosePoliceLogRect.x, Screen.height * choosePoliceLogRect.y, Screen.width * choosePoliceLogRect.width, lineHeight);
            GUIStyle style = new GUIStyle("Box");
            style.fontSize = Mathf.RoundToInt(lineHeight * 0.5f);
            foreach (string log in choosePoliceLogs)
            {
                GUI.Box(guiRect, log, style);
                guiRect.y += lineHeight;
            }
        }
        
    }

    public void Create(GameState state)
    {
        foreach (PlayerSelectWidget widget in playerSelectWidgets)
        {
            // Draggables are returned first so previous selections don't survive the rebuild
            // below.
            widget.ReturnDraggables();
        }
        
        List<Row> players = state.state["players"].Get();
        Dictionary<int, string> selectedPolices = new Dictionary<int, string>();
        // Maps player index to chosen police id; players without a "police" row are left out.
        for(int i=0; i<players.Count; i++)
        {
            Row player = players[i];
            Row selectedPolice = player.Get<Row>("police");
            if (selectedPolice != null)
            {
                selectedPolices.Add(i, (string)selectedPolice.Get<Text>("id"));
            }
        }

        HelperExtensions.DestroyChildObjects(selectedCharacterWidget);
        selectedWidgets = new SelectedCharacterWidget[players.Count];
        int myTeam = UI.Instance.GameplayScreen.MyTeam;

        List<Row> userData = state.state["UserData"].Get();
        for (int i = 0; i < players.Count; i++)
        {
            GameObject newObj = Instantiate(selectedCharacterPrefab);
            newObj.transform.SetParent(selectedCharacterWidget, false);
            selectedWidgets[i] = newObj.GetComponent<SelectedCharacterWidget>();
            // Team numbers are player index + 1, so player 0 can be changed only by team 1, or by
            // anyone when the local team is None.
            selectedWidgets[i].AllowSelection(myTeam == (int)Precinct.Team.None || myTeam == i + 1);
            string playerName = string.Empty;
            if (UI.Instance.FlowMan.OnlineMode)
            {
                foreach (Row data in userData)
                {
                    string team = (string)data.Get<Text>("team");
                    // With no break, the last UserData row whose team matches wins; team "2" names
                    // player index 1.
                    if (team == (i + 1).ToString())
                    {
                        playerName = (string)data.Get<Text>("name");
                    }
                }

                // Online slots with no matching user show "No player"; offline ones show "Player
                // 1", "Player 2" and so on.
                if (playerName == string.Empty)
                {
                    playerName = "No player";
                }
            }
            else
            {
                playerName = "Player " + (i + 1);
            }
            selectedWidgets[i].SetName(playerName);
        }

        foreach (PlayerSelectWidget widget in playerSelectWidgets)
        {
            bool draggableSet = false;
            string selPoliceId = string.Empty;
            foreach (int key in selectedPolices.Keys)
            {
                // Only the first player whose police this widget holds is linked; the draggable
                // and slot are tied to each other and the slot is marked selected.
                if (widget.ContainsId(selectedPolices[key]))
                {
                    DraggablePlayerWidget draggable = widget.GetDraggable(selectedPolices[key]);
                    draggable.AssignSelectedWidget(selectedWidgets[key]);
                    selPoliceId = draggable.PoliceId;
                    selectedWidgets[key].AssignDraggable(draggable);
                    selectedWidgets[key].Select(true);
                    draggableSet = true;
                    break;
                }
            }

            // Without a match every blackout object is turned off; with one, the call also
            // receives the selected police id.
            if (!draggableSet)
            {
                widget.TurnOffBlackoutObjects();
            }
            else
            {
                widget.TurnOffBlackoutObjects(selPoliceId);
            }
        }
    }

    public void ProcessEvent(string[] tokens, GameState state)
    {
        switch (tokens[0])
        {
            case "SET_POLICE":
                AudioController.Play(chooseAudioId);
                break;

            case "CLEAR_POLICE":
                AudioController.Play(unchooseAudioId);
                break;

            case "PHASE":
                // A PHASE token naming any other phase hides the screen; a PHASE without exactly
                // one argument is ignored.
                if (tokens.Length == 2 && tokens[1] != "choosePolice")
                {
                    SetActive(false);
                }
                break;
        }
    }

    public void StartGame()
    {
        if (gameplayScreen.PleaseMayI(Precinct.Action.BEGIN_GAME))
        {
            // The BEGIN_GAME command is sent only when permission is granted, then the screen
            // hides, which triggers OnDisable.
            gameState.SetCommand(Precinct.Action.BEGIN_GAME);
            SetActive(false);
        }
    }

    public void ShowCharacterCard(string policeId)
    {
        // Looks up the card row whose "id" matches the police id in the static "characterCards"
        // data.
        Row policeRow = gameState.CurrentState.staticData.data["characterCards"].Where("id", (Value)policeId).First();
        characterCard.SetInfoFromPolice(policeRow);
        characterCard.gameObject.SetActive(true);

        // Dragging stays off while the card is shown; HideCharacterCard turns it back on for every
        // widget.
        DisallowAllDrag();
    }

    public void HideCharacterCard()
    {
        characterCard.gameObject.SetActive(false);
        AllowAllDrag();
    }

    public void AllowAllDrag()
    {
        foreach (PlayerSelectWidget widget in playerSelectWidgets)
        {
            widget.AllowDrag(true);
        }
    }

    public void DisallowAllDrag()
    {
        foreach (PlayerSelectWidget widget in playerSelectWidgets)
        {
            widget.AllowDrag(false);
        }
    }

    public void EnableStartGameButton()
    {
        startGameButton.interactable = true;
    }

    public void DisableStartGameButton()
    {
        startGameButton.interactable = false;
    }

    // logger live debug
    public void DebugLog(HardCore.Debug.StringDelegate log)
    {
        // The delegate goes to the log file as is, and is invoked once more below to get the text
        // for the on-screen buffer.
        HardCore.Debug.Log(Precinct.Channels.ChoosePolice, log); // log file
        choosePoliceLogs.Add(log()); // gui log buffer
        // Oldest lines are dropped first, keeping at most 30 for OnGUI.
        while (choosePoliceLogs.Count > CHOOSE_POLICE_LOG_MAX)
        {
            choosePoliceLogs.RemoveAt(0);
        }
    }
}
