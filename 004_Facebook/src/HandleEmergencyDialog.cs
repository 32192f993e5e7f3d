/*
 * Runs a two-stage emergency dialog. In part one the current player commits police cards, donuts
 * and a SWAT team to an emergency. In part two dice rolls, success or fail results and an
 * air-support step are played out. ProcessEvent queues every incoming token array, plays audio for
 * commit and uncommit events and, while part one is visible, rebuilds the committed visuals from
 * the end state. The first DID_EMERGENCY starts draining the queue, either through
 * ProcessNextEventInQueue or, when online on another team's turn, through the
 * ProcessOtherPlayerEvents coroutine. finalHandleAttempts and finalHandleChance are shared by both
 * paths, and player actions leave as backslash-separated commands gated by PleaseMayI.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using UObject = UnityEngine.Object;
using Text = UnityEngine.UI.Text;

/// <summary>
/// Uses actionButtons, eventQueue, gameState, gameScreen, committedPoliceCards, committedDonutCards
/// and the card and donut audio ids, which are not declared in this class and come through
/// AbstractMainDialog.
/// </summary>
public class HandleEmergencyDialog : AbstractMainDialog
{
    /// <summary>
    /// Audio id played when a COMMIT_SWAT_TEAM event arrives in ProcessEvent.
    /// </summary>
    [SerializeField]
    protected string commitSwatId = string.Empty;
    /// <summary>
    /// Audio id played when an UNCOMMIT_SWAT_TEAM event arrives in ProcessEvent.
    /// </summary>
    [SerializeField]
    protected string uncommitSwatId = string.Empty;
    /// <summary>
    /// Played each time RevealCircumstance starts its reveal animation.
    /// </summary>
    [SerializeField]
    string revealCircumstanceId = string.Empty;
    /// <summary>
    /// Played for every EMERGENCY_SUCCESS, on both the local and the watching path.
    /// </summary>
    [SerializeField]
    string emergencySuccessId = string.Empty;
    /// <summary>
    /// Played for every EMERGENCY_FAIL and again by DismissSelf when the dialog closes with no
    /// attempts left.
    /// </summary>
    [SerializeField]
    string emergencyFailedId = string.Empty;

    //
    // Part One
    //
    [Header("Parts")]
    [SerializeField]
    GameObject partOne;
    /// <summary>
    /// MoveToPartTwo swaps partOne for partTwo, and partOne.activeInHierarchy is the test used
    /// throughout for which stage is showing.
    /// </summary>
    [SerializeField]
    GameObject partTwo;

    [Header("Part One")]
    [SerializeField]
    GameObject swatPrefab;
    [SerializeField]
    GameObject donutPrefab;
    [SerializeField]
    Text titleText;
    [SerializeField]
    Text difficultyText;
    [SerializeField]
    EventCardEmergencyWidget eventCardWidget;
    [SerializeField]
    Text attemptText;
    [SerializeField]
    Button handleButton;
    [SerializeField]
    EmergencyPoliceCardDropTarget dropTarget;
    [SerializeField]
    GameObject dragHighlight;

    /// <summary>
    /// Placeholder shown while the emergency's circumstance is hidden; RevealCircumstance scales it
    /// away with its RectTweenScale.
    /// </summary>
    [SerializeField]
    GameObject unknownCircumstance;
    [SerializeField]
    Image knownCircumstanceImage;

    /// <summary>
    /// Shown only for emergency cards without unknown circumstances, using the event card's report
    /// sprite.
    /// </summary>
    [SerializeField]
    Image eventCardIconImage;

    //
    // Part Two
    //
    [Header("Part Two")]
    [SerializeField]
    EventCardEmergencyWidget partTwoEventCardWidget;
    [SerializeField]
    Button partTwoHandleButton;
    [SerializeField]
    Text partTwoDifficultyText;
    [SerializeField]
    Text partTwoAttemptText;
    [SerializeField]
    DiceRollWidget diceRollWidget;
    /// <summary>
    /// Turned on by each EMERGENCY_FAIL; this class never turns it off again.
    /// </summary>
    [SerializeField]
    GameObject failToHandleObject;

    //
    // State
    //
    bool didHandle = false;

    /// <summary>
    /// Attempts left to roll. RebuildState recomputes it from helpers until
    /// EMERGENCY_ATTEMPTS_FINALIZED fixes it. It gains one per DIE_ROLL during air support and
    /// loses one per success or fail result.
    /// </summary>
    int finalHandleAttempts = 0;
    int finalHandleChance = 0;

    /// <summary>
    /// True from the PHASE emergencyAirSupport event until a DID_AIRSUPPORT_HANDLE_EMERGENCY or
    /// DID_NOT_AIRSUPPORT_HANDLE_EMERGENCY event; the watching coroutine waits on it.
    /// </summary>
    bool airSupporting = false;

    /// <summary>
    /// Null while no SWAT card is displayed; RebuildState creates or destroys it to match the
    /// swatCommitted flag.
    /// </summary>
    MainDialogSwatCard committedSwatCard = null;

    /// <summary>
    /// Set in Create and cleared by EMERGENCY_ATTEMPTS_FINALIZED, so later rebuilds keep the
    /// server's finalized attempts and chance.
    /// </summary>
    bool allowAttemptUpdate = false;

    //
    // Unity Event Functions
    //

    void Update()
    {
        // Re-evaluated every frame only while part one shows and no three-mode popup is open, so
        // the button follows attempt changes from committed cards.
        if (partOne.activeInHierarchy && !UI.Instance.GameplayScreen.ThreeModePopupIsActive)
        {
            int effectiveAttempts = Precinct.Helpers.GetEmergencyAttemptsConsideringKnownCircumstances(gameState.MostRecentState);
            var isOnline = UI.Instance.FlowMan.OnlineMode;
            bool ourTurn = gameScreen.MyTeam == gameScreen.CurrentPlayerTeam;
            // Online and not this team's turn means this client only watches. Even on its own
            // turn, zero effective attempts disables the button.
            bool failsPostTestDontBust = isOnline && !ourTurn;
            handleButton.interactable = effectiveAttempts > 0 && !failsPostTestDontBust;
        }
    }

    //
    // Abstract Functions
    //

    public override void Create(GameState state)
    {
        // allow attempt updates by default
        allowAttemptUpdate = true;

        // Each Create starts an empty queue; ProcessEvent fills it and both drain paths consume
        // it.
        eventQueue = new Queue<string[]>();

        gameState = UI.Instance.GameState;
        gameScreen = UI.Instance.GameplayScreen;

        // interact buttons on the logic owning player
        var myTeam = UI.Instance.GameplayScreen.MyTeam;
        var curTeam = UI.Instance.GameplayScreen.CurrentPlayerTeam;
        var isOnline = UI.Instance.FlowMan.OnlineMode;
        bool failsPostTestDontBust = isOnline && !(myTeam == curTeam);
        // Offline every action button is usable; online only the team whose turn it is may press
        // them.
        var interactable = !failsPostTestDontBust;
        foreach (var actionButton in actionButtons)
        {
            actionButton.interactable = interactable;
        }

        PostCreate();

        // The game row's phase picks the starting stage; any phase other than "emergency" goes to
        // CreateAtPartTwo.
        var phase = (string)state.state["game"].First().Get<HardCore.Blackboard.Text>("phase");
        if (phase == "emergency")
        {
            CreateAtPartOne(state);
        }
        else
        {
            CreateAtPartTwo(state);
        }
    }

    public override void ProcessEvent(string[] tokens, GameState endState)
    {
        // Every event is queued before the switch, so events handled immediately below, such as
        // DIE_ROLL, are also seen again when the queue is drained.
        eventQueue.Enqueue(tokens);

        switch (tokens[0])
        {
        // Unknown tokens and REVEAL_CIRCUMSTANCE need nothing at arrival and are handled only when
        // drained.
        default:
        case "REVEAL_CIRCUMSTANCE":
            break;

        case "DID_EMERGENCY":
        {
            // Only the first DID_EMERGENCY starts a drain and disables the action buttons.
            // didHandle is never reset here, so later DID_EMERGENCY events are only queued.
            if (!didHandle)
            {
                foreach (var actionButton in actionButtons)
                {
                    actionButton.interactable = false;
                }

                didHandle = true;

                var isOnline = UI.Instance.FlowMan.OnlineMode;
                bool failsPostTestDontBust = isOnline && !(gameScreen.MyTeam == gameScreen.CurrentPlayerTeam);
                // The acting client drains step by step with the handle button in the loop. A
                // watching client plays everything back automatically through the coroutine.
                if (!failsPostTestDontBust)
                {
                    ProcessNextEventInQueue();
                }
                else
                {
                    StartCoroutine(ProcessOtherPlayerEvents());
                }
            }

            break;
        }

        case "DIE_ROLL":
        {
            // During air support each roll adds an attempt ahead of the drain. For example 0
            // attempts becomes 1, the drained DIE_ROLL then shows 1 - 1 = 0, and the outcome event
            // brings the count back to 0.
            if (airSupporting)
            {
                finalHandleAttempts++;
                UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(false);
            }
            break;
        }

        case "CANCELED_EMERGENCY":
        {
            // A cancel puts every committed police card back in its owner's hand before closing
            // the dialog.
            foreach (var card in committedPoliceCards)
            {
                UI.Instance.GameplayScreen.AllPlayersWidget.ReturnCardToHand(card);
            }
            UI.Instance.GameplayScreen.MainDialogHandler.DismissCurrentDialog();
            break;
        }

        case "DID_AIRSUPPORT_HANDLE_EMERGENCY":
        {
            airSupporting = false;
            UI.Instance.GameplayScreen.AirSupportDialogHandler.DismissCurrentDialog();

            var isOnline = UI.Instance.FlowMan.OnlineMode;
            var localPlayer = gameScreen.MyTeam == gameScreen.CurrentPlayerTeam;
            // Offline, or online on this team's turn, the part-two button is re-enabled. The
            // attempt text shows the count including rolls added during air support.
            var interactable = !isOnline || localPlayer;

            if (interactable)
            {
                partTwoHandleButton.interactable = true;
            }
            partTwoAttemptText.text = finalHandleAttempts.ToString();
            break;
        }

        case "DID_NOT_AIRSUPPORT_HANDLE_EMERGENCY":
        {
            airSupporting = false;
            UI.Instance.GameplayScreen.MainDialogHandler.DismissCurrentDialog();
            break;
        }

        case "EMERGENCY_ATTEMPTS_FINALIZED":
        {
            // The server's finalized values replace the helper estimates. tokens[1] is attempts
            // and tokens[2] is chance, and Int32.Parse throws on non-numeric text.
            allowAttemptUpdate = false;
            finalHandleAttempts = Int32.Parse(tokens[1]);
            finalHandleChance = Int32.Parse(tokens[2]);
            break;
        }

        case "REQUEST_ASSISTANCE_CARD":
        case "COMMIT_REDIRECT_TRAFFIC_CARD":
        {
            PlayAudio(commitCardId);
            break;
        }
        case "UNCOMMIT_ASSISTANCE_CARD":
        case "UNCOMMIT_REDIRECT_TRAFFIC_CARD":
        {
            PlayAudio(uncommitCardId);
            break;
        }
        case "COMMIT_DONUT":
        {
            PlayAudio(commitDonutId);
            break;
        }
        case "UNCOMMIT_DONUT":
        {
            PlayAudio(uncommitDonutId);
            break;
        }

        case "COMMIT_SWAT_TEAM":
		{
			PlayAudio(commitSwatId);
			break;
		}
        case "UNCOMMIT_SWAT_TEAM":
		{
			PlayAudio(uncommitSwatId);
			break;
		}
        }

        // Committed visuals are only rebuilt while part one shows. After the switch to part two,
        // end states no longer touch part-one widgets.
        if (partOne.activeInHierarchy)
        {
            RebuildState(endState);
        }
    }

    public override void AddPoliceCard(PlayerPoliceCard card)
    {
        // The card is recorded and shown in the drop target at once, before the server confirms
        // it; RebuildState later reconciles it by index.
        committedPoliceCards.Add(card);
        card.AttachToEvent(dropTarget.ContentTransform);

        DeactivateDropTarget();

        UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForEmergency();

        // Two command forms are tried in order and only the first that PleaseMayI accepts is sent.
        // The assistance form carries player id and hand index. The traffic form carries the card
        // index truncated from float, e.g. 12.0 gives "COMMIT_REDIRECT_TRAFFIC\12" with a single
        // backslash.
        string flavorOne = ("REQUEST_ASSISTANCE_CARD" + "\\" + card.PlayerId + "\\" + card.HandIndex);
        string flavorTwo = ("COMMIT_REDIRECT_TRAFFIC" + "\\" + (int)(float)card.CardInfo.Get<Number>("index"));
        if (gameScreen.PleaseMayI(flavorOne))
        {
            gameState.SetCommand(flavorOne);
        }
        else if (gameScreen.PleaseMayI(flavorTwo))
        {
            gameState.SetCommand(flavorTwo);
        }

        // Only marks the layout for rebuild at a later point, unlike RebuildState, which forces it
        // immediately.
        LayoutRebuilder.MarkLayoutForRebuild(dropTarget.ContentTransform);
    }

    public override void RemovePoliceCard(PlayerPoliceCard card)
    {
        committedPoliceCards.Remove(card);
        dropTarget.RemoveCard(card);

        UI.Instance.GameplayScreen.AllPlayersWidget.ReturnCardToHand(card);
        UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForBustPunks();

        // A type of "traffic" selects the redirect-traffic uncommit by card index. Any other type
        // is sent as an assistance uncommit by player id and hand index.
        var cardType = (string)card.CardInfo.Get<HardCore.Blackboard.Text>("type");
        string updateCommand = string.Empty;
        if (cardType != "traffic")
        {
            updateCommand = ("UNCOMMIT_ASSISTANCE_CARD" + "\\" + card.PlayerId + "\\" + card.HandIndex);
        }
        else
        {
            updateCommand = ("UNCOMMIT_REDIRECT_TRAFFIC" + "\\" + (int)(float)card.CardInfo.Get<Number>("index"));
        }
        if (gameScreen.PleaseMayI(updateCommand))
        {
            gameState.SetCommand(updateCommand);
        }
    }

    /// <summary>
    /// Drag highlight and drop raycasting are always switched together, here and in
    /// DeactivateDropTarget.
    /// </summary>
    public override void ActivateDropTarget()
    {
        dragHighlight.SetActive(true);
        dropTarget.SetRaycastTargetActive(true);
    }

    public override void DeactivateDropTarget()
    {
        dragHighlight.SetActive(false);
        dropTarget.SetRaycastTargetActive(false);
    }

    /// <summary>
    /// Handles one queued event per call and continues by calling itself, directly or through
    /// delayed Invoke. The chain pauses where the player must press the handle button or an
    /// animation callback must fire, and ends on an empty queue.
    /// </summary>
    public override void ProcessNextEventInQueue()
    {
        if (eventQueue.Count > 0)
        {
            var next = eventQueue.Peek();
            // A DIE_ROLL seen while still in part one is peeked and not dequeued. MoveToPartTwo is
            // scheduled and the roll stays queued for a later call once part two is active.
            if (next[0] == "DIE_ROLL" && !partTwo.activeInHierarchy)
            {
                int chance = Precinct.Helpers.GetEmergencyChanceConsideringKnownCircumstances(gameState.CurrentState);
                int attempts = Precinct.Helpers.GetEmergencyAttemptsConsideringKnownCircumstances(gameState.CurrentState);
                // Calls MoveToPartTwo by name with zero delay, passing the chance and attempts
                // computed from the current state.
                HelperExtensions.Invoke(this, "MoveToPartTwo", 0.0f, new object[] { chance, attempts });
            }
            else
            {
                var tokens = eventQueue.Dequeue();

                // Joins the tokens with backslashes only for the log line.
                string debug = string.Empty;
                foreach (string token in tokens) debug += token + "\\";
                Debug.Log("Process event: " + debug);

                // Both other handlers stop processing events before each dispatched event. Air
                // support is switched back on only by the PHASE emergencyAirSupport case.
                UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(false);
                UI.Instance.GameplayScreen.ModalDialogHandler.AllowEventProcessing(false);
                switch (tokens[0])
                {

                default:
                {
                    // Events with no visual step are skipped and the next is handled at once by
                    // recursion, with no delay.
                    ProcessNextEventInQueue();
                    break;
                }

                case "REVEAL_CIRCUMSTANCE":
                    {
                        // RevealCircumstance ends by scheduling MoveToPartTwo instead of returning
                        // to the queue.
                        this.Invoke("RevealCircumstance", 0.5f);
                        break;
                    }

                case "DIE_ROLL":
                    {
                        // The attempt text already shows the count after this roll, before the
                        // outcome event lowers the field; with 3 attempts it reads 2.
                        partTwoHandleButton.interactable = false;
                        partTwoAttemptText.text = (finalHandleAttempts - 1).ToString();
                        int result = 0;
                        // A result that is unparsable or not positive plays no animation, and
                        // nothing further is scheduled from this case.
                        Int32.TryParse(tokens[1], out result);
                        if (result > 0)
                        {
                            diceRollWidget.gameObject.SetActive(true);
                            // OnDiceRollFinished removes this listener and resumes the queue half
                            // a second after the animation ends.
                            diceRollWidget.onFinishedEvent.AddListener(OnDiceRollFinished);
                            diceRollWidget.RollDice(result);
                        }
                        break;
                    }

                case "EMERGENCY_SUCCESS":
                    {
                        // Counts the attempt and continues with the next event after half a
                        // second.
                        finalHandleAttempts--;
                        PlayAudio(emergencySuccessId);

                        this.Invoke("ProcessNextEventInQueue", 0.5f);
                        break;
                    }

                case "EMERGENCY_FAIL":
                    {
                        finalHandleAttempts--;
                        PlayAudio(emergencyFailedId);

                        failToHandleObject.SetActive(true);
                        Debug.Log("attempts: " + finalHandleAttempts);
                        // While attempts remain the chain stops and the part-two button comes back
                        // after half a second for the next roll. At zero the queue continues
                        // instead.
                        if (finalHandleAttempts > 0)
                        {
                            HelperExtensions.Invoke(this, "SetPartTwoHandleButtonInteractable", 0.5f, new object[] { true });
                        }
                        else
                        {
                            this.Invoke("ProcessNextEventInQueue", 0.5f);
                        }

                        break;
                    }

                case "PHASE":
                    {
                        switch (tokens[1])
                        {
                        // Opens the air-support dialog on the most recent state. The chain stops
                        // here, and the air-support result events in ProcessEvent take over.
                        case "emergencyAirSupport":
                            {
                                airSupporting = true;
                                UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(true);
                                UI.Instance.GameplayScreen.AirSupportDialogHandler.Create(gameState.MostRecentState);
                                break;
                            }

                        // Any phase other than air support closes the dialog.
                        default:
                        {
                            UI.Instance.GameplayScreen.MainDialogHandler.DismissCurrentDialog();
                            break;
                        }
                        }

                        break;
                    }

                // dismiss dialog
                case "SET_ACTION_TAKEN":
                // Both SET_ACTION_TAKEN and INJURED end the dialog immediately.
                case "INJURED":
                    {
                        UI.Instance.GameplayScreen.MainDialogHandler.DismissCurrentDialog();
                        break;
                    }

                case "DID_EMERGENCY":
                {
                    // The DID_EMERGENCY that triggered the drain is dequeued here. It moves to
                    // part two if still in part one, otherwise it is skipped.
                    if (!partTwo.activeInHierarchy)
                    {
                        int chance = Precinct.Helpers.GetEmergencyChanceConsideringKnownCircumstances(gameState.CurrentState);
                        int attempts = Precinct.Helpers.GetEmergencyAttemptsConsideringKnownCircumstances(gameState.CurrentState);
                        MoveToPartTwo(chance, attempts);
                    }
                    else
                    {
                        ProcessNextEventInQueue();
                    }
                    break;
                }
                }
            }
        }
        else
        {
            // With an empty queue the chain simply ends until another call starts it.
            Debug.Log("empty queue");
        }
    }

    //
    // Public Functions
    //

    public void Handle()
    {
        // Sent only if PleaseMayI allows it; on success every player's hand is closed.
        var command = "DO_EMERGENCY";
        if (gameScreen.PleaseMayI(command))
        {
            gameState.SetCommand(command);
            UI.Instance.GameplayScreen.AllPlayersWidget.CloseAllHands();
        }
    }

    public void Cancel()
    {
        // Server confirmation arrives as CANCELED_EMERGENCY, which returns committed cards and
        // closes the dialog.
        var command = "CANCEL_EMERGENCY";
        if (gameScreen.PleaseMayI(command))
        {
            gameState.SetCommand(command);
            UI.Instance.GameplayScreen.AllPlayersWidget.CloseAllHands();
        }
    }

    //
    // Private Functions
    //

    void CreateAtPartOne(GameState state)
    {
        partOne.SetActive(true);
        partTwo.SetActive(false);

        // Other handlers stay blocked while part one is open.
        UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(false);
        UI.Instance.GameplayScreen.ModalDialogHandler.AllowEventProcessing(false);
        // Fresh lists on each creation. RebuildState at the end fills them from the state's
        // committed cards and donut count.
        committedPoliceCards = new List<PlayerPoliceCard>();
        committedDonutCards = new List<MainDialogDonutCard>();

        var game = state.state["game"].First();

        var emergency = game.Get<Row>("targetEmergency");
        // Without a targetEmergency the whole card, title and circumstance setup is skipped, but
        // players are still added.
        var card = emergency != null ? emergency.Get<Row>("card") : null;
        if (emergency != null)
        {
            // The chance is taken from MostRecentState, not from the state passed in. Both card
            // widgets show the same value.
            var effectiveChance = Precinct.Helpers.GetEmergencyChanceConsideringKnownCircumstances(gameState.MostRecentState);
            eventCardWidget.SetInfo(state, card, true);
            eventCardWidget.SetDifficulty(effectiveChance);
            partTwoEventCardWidget.SetInfo(state, card, true);
            partTwoEventCardWidget.SetDifficulty(effectiveChance);

            // Prefixes the uppercased title, so a title "Fire" is shown as "HANDLE FIRE".
            titleText.text = "HANDLE " + ((string)card.Get<HardCore.Blackboard.Text>("title")).ToUpper();
            difficultyText.text = Precinct.Helpers.GetEmergencyChanceConsideringKnownCircumstances(gameState.MostRecentState).ToString();

            var unknownCircumstances = (bool)card.Get<Bool>("unknownCircumstances");
            if (unknownCircumstances)
            {
                eventCardIconImage.gameObject.SetActive(false);

                // Finds the current-emergency row whose card index matches the target card. If
                // none matches, the circumstance images keep their previous visibility.
                var riggedCard = state.state["currentEmergencies"].Get().FirstOrDefault(row =>
                {
                    var listCard = row.Get<Row>("card");
                    int index = (int)(float)card.Get<Number>("index");
                    int listIndex = (int)(float)listCard.Get<Number>("index");
                    return index == listIndex;
                });
                if (riggedCard != null)
                {
                    var circumstanceInfo = riggedCard.Get<Row>("circumstance");
                    var type = (string)circumstanceInfo.Get<HardCore.Blackboard.Text>("type");
                    // The circumstance sprite is assigned even while hidden, so the reveal tween
                    // can show it.
                    var unknownInfo = UI.Instance.Assets.GetUnknownCircumstance(type);
                    knownCircumstanceImage.sprite = unknownInfo.sprite;
                    if ((bool)riggedCard.Get<Bool>("circumstanceHidden"))
                    {
                        unknownCircumstance.SetActive(true);
                        knownCircumstanceImage.gameObject.SetActive(false);
                    }
                    else
                    {
                        unknownCircumstance.SetActive(false);
                        knownCircumstanceImage.gameObject.SetActive(true);
                    }
                }
            }
            else
            {
                int index = (int)(float)card.Get<Number>("index");
                var eventCard = UI.Instance.Assets.GetEventCard(index);
                eventCardIconImage.gameObject.SetActive(true);
                eventCardIconImage.sprite = eventCard.reportSprite;
                if (eventCardIconImage.sprite)
                {
                    var aspectRatioFitter = eventCardIconImage.GetComponent<AspectRatioFitter>();
                    if (aspectRatioFitter)
                    {
                        float width = eventCardIconImage.sprite.rect.width;
                        float height = eventCardIconImage.sprite.rect.height;
                        // Matches the sprite's proportions; a 200 by 100 sprite gives 2.0, and
                        // zero height falls back to 1.
                        aspectRatioFitter.aspectRatio = height > 0 ? width / height : 1.0f;
                    }
                }
                unknownCircumstance.SetActive(false);
                knownCircumstanceImage.gameObject.SetActive(false);
            }
        }

        // add current player
        var currentPlayer = game.Get<Row>("currentPlayer");
        // Only the current player contributes their emergency skill. Every other helper is added
        // with level 1.
        var skillLevel = Precinct.Helpers.GetPlayerSkill(currentPlayer, "skill_emergency");
        var newTransform = AddPlayer(currentPlayer, "emergency", skillLevel, true);
        newTransform.SetParent(dropTarget.ContentTransform, false);

        var adjacentPlayers = Precinct.Helpers.GetAdjacentPlayersWhoCanHelpWithEmergency(state);

        // add all adjacent players
        var playerList = state.state["players"].Get();
        foreach (var player in playerList)
        {
            if (player == currentPlayer) continue;
            var id = (string)player.Get<HardCore.Blackboard.Text>("playerID");
            // A player joins if the helper list names their playerID or their street row equals
            // the current player's.
            if (adjacentPlayers.Contains(id) || player.Get<Row>("street") == currentPlayer.Get<Row>("street"))
            {
                newTransform = AddPlayer(player, "emergency", 1, false);
                newTransform.SetParent(dropTarget.ContentTransform, false);
            }
        }

        var supportVehicle = game.Get<Row>("supportVehicle");
        // The support vehicle joins if the helper list contains "supportVehicle" or its row equals
        // the current player's street.
        if (adjacentPlayers.Contains("supportVehicle") || supportVehicle == currentPlayer.Get<Row>("street"))
        {
            newTransform = AddSupportVehicle("emergency");
            newTransform.SetParent(dropTarget.ContentTransform, false);
        }

        // Brings committed cards, donuts and the SWAT card in line with the creation state
        // straight away.
        RebuildState(state);
    }

    void CreateAtPartTwo(GameState state)
    {

    }

    /// <summary>
    /// Reconciles what the drop target shows with the state. Police cards are matched by numeric
    /// index, donuts by count and the SWAT card by flag.
    /// </summary>
    void RebuildState(GameState state)
    {
        // update effective attempts
        if (allowAttemptUpdate)
        {
            finalHandleAttempts = Precinct.Helpers.GetEmergencyAttemptsConsideringKnownCircumstances(state);
            finalHandleChance = Precinct.Helpers.GetEmergencyChanceConsideringKnownCircumstances(state);
        }
        eventCardWidget.SetDifficulty(finalHandleChance);
        partTwoEventCardWidget.SetDifficulty(finalHandleChance);
        attemptText.text = finalHandleAttempts.ToString();
        difficultyText.text = finalHandleChance.ToString();

        var game = state.state["game"].First();

        // get cards
        var committedCards = (List<Row>)game.Get<Group<Row>>("committedCards");
        var committedRedirect = (List<Row>)game.Get<Group<Row>>("committedRedirectTrafficCards");
        // Redirect-traffic cards are appended to the same list, so both kinds are matched by index
        // in one pass.
        committedCards.AddRange(committedRedirect);

        // remove committed cards missing from state
        var removeCards = new List<PlayerPoliceCard>();
        // Missing cards are collected first and removed afterwards, since the list cannot change
        // while it is being iterated.
        foreach (var card in committedPoliceCards)
        {
            int index = (int)(float)card.CardInfo.Get<Number>("index");
            if (!committedCards.Exists(row =>
            {
                int newIndex = (int)(float)row.Get<Number>("index");
                return index == newIndex;
            }))
            {
                removeCards.Add(card);
            }
        }
        foreach (var card in removeCards)
        {
            committedPoliceCards.Remove(card);
            UI.Instance.GameplayScreen.AllPlayersWidget.ReturnCardToHand(card);
        }

        // create committed cards that exist in state but not visually
        foreach (var card in committedCards)
        {
            int index = (int)(float)card.Get<Number>("index");

            if (!committedPoliceCards.Exists(ppc =>
            {
                int cardIndex = (int)(float)ppc.CardInfo.Get<Number>("index");
                return index == cardIndex;
            }))
            {
                // A card that no hand holds is logged and skipped, and is looked up again on the
                // next rebuild.
                var playerCard = UI.Instance.GameplayScreen.AllPlayersWidget.GetPoliceCard(index);
                if (playerCard)
                {
                    committedPoliceCards.Add(playerCard);
                    playerCard.AttachToEvent(dropTarget.ContentTransform);
                }
                else
                {
                    Debug.LogError("could not find card " + index + " in any hand");
                }
            }
        }

        var committedDonuts = game.Get<Number>("committedDonuts");
        // An absent committedDonuts counts as zero.
        int donutCount = committedDonuts == null ? 0 : (int)(float)committedDonuts;
        if (donutCount != committedDonutCards.Count)
        {
            // With 1 donut in state and 3 shown, diff is -2 and the first two cards are destroyed.
            // With 4 in state and 1 shown, three are created.
            int diff = donutCount - committedDonutCards.Count;

            if (diff < 0)
            {
                for (int i = 0; i < Mathf.Abs(diff); ++i)
                {
                    var card = committedDonutCards[0];
                    committedDonutCards.Remove(card);
                    // The Unity null check skips objects already destroyed.
                    if (card)
                    {
                        UnityEngine.Object.Destroy(card.gameObject);
                    }
                }
            }
            else
            {
                for (int i = 0; i < diff; ++i)
                {
                    var gameObj = UnityEngine.Object.Instantiate(donutPrefab);
                    gameObj.transform.SetParent(dropTarget.ContentTransform, false);
                    var newCard = gameObj.GetComponent<MainDialogDonutCard>();
                    committedDonutCards.Add(newCard);
                }
            }
        }

        // create swat card if active
        var swatCommitted = (bool)game.Get<Bool>("swatCommitted");
        if (swatCommitted && !committedSwatCard)
        {
            var gameObj = UnityEngine.Object.Instantiate(swatPrefab);
            gameObj.transform.SetParent(dropTarget.ContentTransform, false);
            committedSwatCard = gameObj.GetComponent<MainDialogSwatCard>();
        }
        else if (!swatCommitted && committedSwatCard)
        {
            UnityEngine.Object.Destroy(committedSwatCard.gameObject);
            committedSwatCard = null;
        }

        // Highlights and layout are refreshed after every reconcile, and the layout is forced
        // immediately, not deferred.
        UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForEmergency();
        LayoutRebuilder.ForceRebuildLayoutImmediate(dropTarget.ContentTransform);
    }

    /// <summary>
    /// Hides any dice widget, swaps to part two and shows the given difficulty and attempts. The
    /// button follows the attempts parameter.
    /// </summary>
    void MoveToPartTwo(int difficulty, int attempts)
    {
        diceRollWidget.gameObject.SetActive(false);

        partOne.SetActive(false);
        partTwo.SetActive(true);

        bool buttonInteractable = attempts > 0;
        partTwoHandleButton.interactable = buttonInteractable;

        partTwoDifficultyText.text = difficulty.ToString();
        partTwoAttemptText.text = attempts.ToString();

        // Checks the finalHandleAttempts field, not the parameter. At zero, DismissSelf runs after
        // two seconds.
        if (finalHandleAttempts == 0)
        {
            this.Invoke("DismissSelf", 2.0f);
        }
    }

    /// <summary>
    /// The part-two widget reveals at once. Part one plays two chained tweens: the placeholder
    /// first, then the known image. After that its texts update and MoveToPartTwo is scheduled two
    /// seconds later.
    /// </summary>
    void RevealCircumstance()
    {
        partTwoEventCardWidget.RevealCircumstance();
        partTwoEventCardWidget.SetDifficulty(finalHandleChance);

        var tween = unknownCircumstance.GetComponent<RectTweenScale>();
        var knownTween = knownCircumstanceImage.GetComponent<RectTweenScale>();

        tween.onFinishedEvent.AddListener(() =>
        {
            knownCircumstanceImage.gameObject.SetActive(true);
            knownTween.onFinishedEvent.AddListener(() =>
            {
                eventCardWidget.RevealCircumstance();
                eventCardWidget.SetDifficulty(finalHandleChance);
                attemptText.text = finalHandleAttempts.ToString();
                difficultyText.text = finalHandleChance.ToString();
                unknownCircumstance.SetActive(false);

                HelperExtensions.Invoke(this, "MoveToPartTwo", 2.0f, new object[] { finalHandleChance, finalHandleAttempts });
            });
            knownTween.PlayForward();
        });
        tween.PlayForward();

        PlayAudio(revealCircumstanceId);
    }

    /// <summary>
    /// Unsubscribes before resuming, so one roll does not resume the queue twice.
    /// </summary>
    void OnDiceRollFinished()
    {
        diceRollWidget.onFinishedEvent.RemoveListener(OnDiceRollFinished);
        this.Invoke("ProcessNextEventInQueue", 0.5f);
    }

    /// <summary>
    /// Called by name through HelperExtensions.Invoke so the button returns after a delay.
    /// </summary>
    void SetPartTwoHandleButtonInteractable(bool state)
    {
        partTwoHandleButton.interactable = state;
    }

    /// <summary>
    /// Plays the failure audio and closes the dialog.
    /// </summary>
    void DismissSelf()
    {
        PlayAudio(emergencyFailedId);
        UI.Instance.GameplayScreen.MainDialogHandler.DismissCurrentDialog();
    }

    /// <summary>
    /// Playback for a watching client. It steps through the queue with fixed waits and no button
    /// input, and closes the dialog once the queue is found empty. Events queued by ProcessEvent
    /// during a wait are picked up by the same loop.
    /// </summary>
    IEnumerator ProcessOtherPlayerEvents()
    {
        partTwoHandleButton.interactable = false;

        yield return new WaitForSeconds(0.5f);

        if (eventQueue != null)
        {
            bool rollFinished;
            while (eventQueue.Count > 0)
            {
                var next = eventQueue.Peek();
                // A roll seen in part one first switches to part two and waits a second. The next
                // pass finds part one inactive and dequeues the roll.
                if (next[0] == "DIE_ROLL" && partOne.activeInHierarchy)
                {
                    MoveToPartTwo(finalHandleChance, finalHandleAttempts);
                    partTwoHandleButton.interactable = false;
                    yield return new WaitForSeconds(1.0f);
                }
                else
                {
                    var tokens = eventQueue.Dequeue();

                    string debug = string.Empty;
                    foreach (string token in tokens) debug += token + "\\";
                    Debug.Log("Process event: " + debug);

                    UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(false);
                    UI.Instance.GameplayScreen.ModalDialogHandler.AllowEventProcessing(false);
                    switch (tokens[0])
                    {
                    case "REVEAL_CIRCUMSTANCE":
                        RevealCircumstance();
                        // Waits three seconds for the reveal tweens, which also schedule their own
                        // MoveToPartTwo after two seconds.
                        yield return new WaitForSeconds(3f);
                        break;

                    case "DIE_ROLL":

                        partTwoAttemptText.text = (finalHandleAttempts - 1).ToString();
                        int result = 0;
                        Int32.TryParse(tokens[1], out result);
                        if (result > 0)
                        {
                            // A local flag set by the widget's finish event lets the coroutine
                            // wait until the dice animation is done.
                            rollFinished = false;
                            diceRollWidget.gameObject.SetActive(true);
                            diceRollWidget.onFinishedEvent.AddListener(() =>
                            {
                                rollFinished = true;
                            });
                            diceRollWidget.RollDice(result);

                            yield return new WaitUntil(() => rollFinished);

                            yield return new WaitForSeconds(0.5f);
                        }
                        break;

                    case "EMERGENCY_SUCCESS":

                        PlayAudio(emergencySuccessId);

                        finalHandleAttempts -= 1;

                        yield return new WaitForSeconds(0.5f);
                        break;

                    case "EMERGENCY_FAIL":
                        PlayAudio(emergencyFailedId);

                        failToHandleObject.SetActive(true);

                        finalHandleAttempts -= 1;

                        yield return new WaitForSeconds(0.5f);
                        break;
                    case "PHASE":
                        switch (tokens[1])
                        {
                        default:
                            break;

                        case "emergencyAirSupport":
                            {
                                airSupporting = true;
                                UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(true);
                                UI.Instance.GameplayScreen.AirSupportDialogHandler.Create(gameState.MostRecentState);

                                // Waits frame by frame until ProcessEvent clears airSupporting on
                                // one of the air-support result events.
                                while (airSupporting)
                                {
                                    yield return null;
                                }
                                break;
                            }
                        }
                        break;

                    case "DID_EMERGENCY":
                        {
                            // Moves to part two with current helper values only if the stage has
                            // not switched yet.
                            if (!partTwo.activeInHierarchy)
                            {
                                int chance = Precinct.Helpers.GetEmergencyChanceConsideringKnownCircumstances(gameState.CurrentState);
                                int attempts = Precinct.Helpers.GetEmergencyAttemptsConsideringKnownCircumstances(gameState.CurrentState);
                                MoveToPartTwo(chance, attempts);
                            }
                        }
                        break;
                    }
                }
            }
        }

        // Closes the dialog once the loop finds no queued events, or straight away if the queue is
        // null.
        UI.Instance.GameplayScreen.MainDialogHandler.DismissCurrentDialog();
    }
}
