/*
 * Runs the capture-punks dialog in two stages. Player actions are sent as commands through
 * gameScreen.PleaseMayI and gameState.SetCommand. The resulting events come back through
 * ProcessEvent, which queues each one, reacts at once to a few, and rebuilds part one's view from
 * blackboard state while part one is showing. In part two the acting client works through the
 * queue with ProcessNextEventInQueue, chained by Invoke delays, the dice-roll callback and punk
 * clicks, while a spectating client replays it in the ProcessOtherPlayerEvents coroutine. Both
 * paths share finalBustAttempts, punksRemaining, airSupporting and bustablePunks, whose front
 * entry is the punk being attempted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GaldaTec.RulesEngine;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// This manages the capture punks interaction.  The game is split into two parts.
///
/// Part one involves commiting police cards and donuts to the currently active cop, and determing the
/// success of each punk at once.  When all of the punks have been verified or the player has run out of donuts and
/// police cards, the player can move to part two.  In part two, the player determines success for one punk at a time.
/// 
/// The game itself works on the idea that each interaction with the dialog triggers a coresponding event (clicking a button
/// triggers a command that then triggers an event).  The dialog handles an event by first creating a new state, and then updating
/// the views to reflect the new state.  If there are policecards to move between the two, this is also handled with state, not 
/// by moving the actual objects.
///
/// Because of this, case-specific events in the update function take care of triggering necessary view updates that are not covered
/// by the checks.
///
/// Relevant events:
///
/// DO_BUSTPUNKS is the command triggered when the 'Bust!' button is pressed.  It shifts the dialog into part two
///
/// CANCEL_BUSTPUNKS/BUST_PUNKS_CANCELED is the command triggered when the 'x' button is pressed.  It closed the dialog entirely, and
/// the handler returnes any committed police cards to the player's hand.
///
/// REQUEST_ASSISTANCE_CARD/UNCOMMIT_ASSISTANCE_CARD triggers the commitment of a policecard, to be removed from a hand and placed
/// on the officer card.
///
/// COMMIT_DONUT/UNCOMMIT_DONUT trigger the same actions for donuts (these are hardcoded, unlike the above which are created with an
/// id specific to a given player and card index)
///
/// DID_AIRSUPPORT_BUST_PUNKS ends air support and lets the current punk on part two be busted again
///
/// INJURED tells the dialog to end
///
/// ACTION_TAKEN also means the dialog is over.
/// 
/// </summary>

public class BustPunksDialog : AbstractMainDialog
{
    #region UNITY INSPECTOR VARIABLES

    /// <summary>
    /// Audio id played when COMMIT_OFFICER_TO_BUST arrives; uncommitOfficerId below is played for
    /// UNCOMMIT_OFFICER_TO_BUST.
    /// </summary>
    [SerializeField]
    string commitOfficerId = string.Empty;

    [SerializeField]
    string uncommitOfficerId = string.Empty;
    /// <summary>
    /// Played on BUST_SUCCESS, on both the acting path and the spectator path.
    /// </summary>
    [SerializeField]
    string bustSuccessId = string.Empty;

    /// <summary>
    /// Played on BUST_FAILURE, on both processing paths.
    /// </summary>
    [SerializeField]
    string bustFailedId = string.Empty;

    /// <summary>
    /// Fanfare played when punksRemaining reaches zero; the acting path also reads its AudioItem to
    /// get the volume for a delayed play.
    /// </summary>
    [SerializeField]
    string allPunksBustedId = string.Empty;

    /// <summary>
    /// Root objects of the two stages; ProcessEvent only calls RebuildState while partOne is active
    /// in the hierarchy.
    /// </summary>
    [HeaderAttribute("Parts")]
    [SerializeField]
    GameObject partOne;

    [SerializeField]
    GameObject partTwo;

    /// <summary>
    /// Instantiated into the drop target by RebuildState, one per committed donut.
    /// </summary>
    [HeaderAttribute("Part One")]
    [SerializeField]
    GameObject donutPrefab;

    /// <summary>
    /// Instantiated by RebuildState, one per entry in the game's committedOfficers group.
    /// </summary>
    [SerializeField]
    GameObject officerPrefab;

    [SerializeField]
    GameObject punkPrefab;

    [SerializeField]
    GameObject murdererPrefab;

    /// <summary>
    /// Shows the arrest chance in part one; the attribute lets Unity load a reference saved under
    /// the field name punkCountText.
    /// </summary>
    [SerializeField]
    [UnityEngine.Serialization.FormerlySerializedAs("punkCountText")]
    Text arrestChanceText;

    /// <summary>
    /// Its width is the room available for the punk row; ResizePunkLayout compares it with
    /// punkLayoutTransform, which holds the punk icons.
    /// </summary>
    [SerializeField]
    RectTransform punkParentTransform;

    [SerializeField]
    RectTransform punkLayoutTransform;

    /// <summary>
    /// Shows finalBustAttempts during part one, refreshed on each RebuildState.
    /// </summary>
    [SerializeField]
    Text attemptText;

    [SerializeField]
    MainDialogOfficerWidget officerWidget;

    /// <summary>
    /// Its ContentTransform holds the player, support vehicle, police card, donut and officer
    /// visuals of part one.
    /// </summary>
    [SerializeField]
    BustPunksPoliceCardDropTarget dropTarget;

    /// <summary>
    /// Shown together with the drop target's raycast being enabled, so the highlight marks when a
    /// card can be dropped.
    /// </summary>
    [SerializeField]
    GameObject dropTargetHighlight;

    /// <summary>
    /// Part-two widgets are built from these prefabs in MoveToPartTwo and kept in bustablePunks.
    /// </summary>
    [HeaderAttribute("Part Two")]
    [SerializeField]
    GameObject bustablePunkPrefab;

    [SerializeField]
    GameObject bustableMurdererPrefab;

    [SerializeField]
    DiceRollWidget diceRollWidget;

    [SerializeField]
    RectTransform bustablePunkParent;

    [SerializeField]
    Text bustChanceText;

    [SerializeField]
    Text remainingAttemptsText;

    /// <summary>
    /// Seconds before the next queued event after a bust sequence ends; it is also the start delay
    /// of the all-busted fanfare.
    /// </summary>
    [SerializeField]
    float bustCompleteDelay = 1.0f;

    /// <summary>
    /// Extra seconds added after the fanfare before the queue resumes, and the wait before the
    /// fanfare on the spectator path.
    /// </summary>
    [SerializeField]
    float allPunksBustedDelay = 1.5f;

    #endregion

    /// <summary>
    /// Set once part two is shown, so only the first DIE_ROLL switches stages; later rolls only
    /// count when air support is active.
    /// </summary>
    bool didBust;
    /// <summary>
    /// True from the punksAirSupport phase until a DID_AIRSUPPORT or DID_NOT_AIRSUPPORT event; the
    /// spectator coroutine polls it each frame.
    /// </summary>
    bool airSupporting;
    /// <summary>
    /// True when the targeted hood has an active gang; it selects the punk sprite in both stages.
    /// </summary>
    bool isGang;
    /// <summary>
    /// murdererArrestable comes from the game row and defaults to false; murdererPresent is set
    /// when the murderer's hood equals the targeted hood.
    /// </summary>
    bool murdererArrestable;
    bool murdererPresent;
    /// <summary>
    /// While true, RebuildState reloads finalBustAttempts from state; a valid
    /// BUST_ATTEMPTS_FINALIZED event clears it so the count stays fixed.
    /// </summary>
    bool allowAttemptUpdate;

    /// <summary>
    /// Attempts left in part two; each BUST_SUCCESS or BUST_FAILURE on the acting path takes one,
    /// and an air-support die roll adds one.
    /// </summary>
    int finalBustAttempts;
    /// <summary>
    /// Punks still to bust. It counts the murderer only when present and arrestable, and it is set
    /// in CreateAtPartOne or CreateAtPartTwo.
    /// </summary>
    int punksRemaining;
    /// <summary>
    /// Read once in Create and shown in part two.
    /// </summary>
    int bustChance;

    /// <summary>
    /// Officer card widgets are matched to committedOfficers by count only, not by identity.
    /// </summary>
    List<MainDialogOfficerCard> committedOfficerCards;

    /// <summary>
    /// The front entry is the punk currently bustable; success removes it, so the next one moves to
    /// the front.
    /// </summary>
    List<BustablePunkWidget> bustablePunks;

    /// <summary>
    /// Stops the spectator replay coroutine and re-enables the air support and modal handlers, so
    /// they do not stay paused if the dialog goes away mid-sequence.
    /// </summary>
    void OnDisable()
    {
        StopAllCoroutines();
        UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(true);
        UI.Instance.GameplayScreen.ModalDialogHandler.AllowEventProcessing(true);
    }

    /// <summary>
    /// Resets the attempt update flag and event queue, caches the game objects, then opens at the
    /// stage that matches the game phase.
    /// </summary>
    public override void Create(GameState state)
    {
        allowAttemptUpdate = true;
        eventQueue = new Queue<string[]>();

        gameState = UI.Instance.GameState;
        gameScreen = UI.Instance.GameplayScreen;

        bustChance = Precinct.Helpers.GetArrestChance(state);

        int myTeam = UI.Instance.GameplayScreen.MyTeam;
        int team = UI.Instance.GameplayScreen.CurrentPlayerTeam;
        bool online = UI.Instance.FlowMan.OnlineMode;

        // Only an online game where it is another team's turn blocks input; offline, every client
        // may submit.
        bool allowSubmitActions = !(online && myTeam != team);

        //Set buttons interactable if allowed
        foreach (Button actionButtonT in actionButtons)
        {
            actionButtonT.interactable = allowSubmitActions;
        }

        PostCreate();

        // Phase "bustpunks" means cards can still be committed; any other phase opens straight
        // into part two.
        string phase = (string)state.state["game"].First().Get<HardCore.Blackboard.Text>("phase");

        if (phase == "bustpunks")
        {
            CreateAtPartOne(state);
        }
        else
        {
            CreateAtPartTwo(state);
        }
    }

    /// <summary>
    /// Every event is queued before anything else, so part-two processing sees it later even when
    /// it is also handled here.
    /// </summary>
    public override void ProcessEvent(string[] tokens, GameState state)
    {
        eventQueue.Enqueue(tokens);

        switch (tokens[0])
        {
            // The first die roll means the bust has started and switches to part two. A roll
            // during air support grants one more attempt and keeps the air support handler paused.
            case "DIE_ROLL":
                if (!didBust)
                {
                    didBust = true;
                    MoveToPartTwo(bustChance, GetPunkCount(gameState.CurrentState));
                }
                else
                {
                    if (airSupporting)
                    {
                        finalBustAttempts += 1;
                        UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(false);
                    }
                }
                break;

            // Here INJURED only closes the dialog during air support; otherwise it is handled when
            // the queue reaches it.
            case "INJURED":
                if (airSupporting)
                {
                    UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(true);
                    UI.Instance.GameplayScreen.ModalDialogHandler.AllowEventProcessing(true);
                    UI.Instance.GameplayScreen.MainDialogHandler.DismissCurrentDialog();
                }
                break;

            // Air support is over, so the front punk is made bustable and clickable again for the
            // acting client, and the attempts text shows the updated count.
            case "DID_AIRSUPPORT_BUST_PUNKS":
                airSupporting = false;
                UI.Instance.GameplayScreen.AirSupportDialogHandler.DismissCurrentDialog();
                bool online = UI.Instance.FlowMan.OnlineMode;
                bool allowSubmitActions = !(online && gameScreen.MyTeam != gameScreen.CurrentPlayerTeam);
                if (allowSubmitActions)
                {
                    BustablePunkWidget punkw = bustablePunks[0];
                    punkw.SetBustable(true);
                    punkw.AllowClick(true);
                }
                remainingAttemptsText.text = finalBustAttempts.ToString();
                break;


            // Declining air support closes everything, after re-enabling the paused handlers.
            case "DID_NOT_AIRSUPPORT_BUST_PUNKS":
                airSupporting = false;
                UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(true);
                UI.Instance.GameplayScreen.ModalDialogHandler.AllowEventProcessing(true);
                UI.Instance.GameplayScreen.MainDialogHandler.DismissCurrentDialog();
                break;

            // Cards attached to the drop target are sent back to their owners' hands before the
            // dialog is gone.
            case "BUST_PUNKS_CANCELED":
                UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(true);
                UI.Instance.GameplayScreen.ModalDialogHandler.AllowEventProcessing(true);
                UI.Instance.GameplayScreen.MainDialogHandler.DismissCurrentDialog();
                //return cards to hands
                foreach (PlayerPoliceCard card in committedPoliceCards)
                {
                    UI.Instance.GameplayScreen.AllPlayersWidget.ReturnCardToHand(card);
                }
                break;

            // These are only queued; no view change is needed.
            case "DISCARD_POLICECARD":
            case "USE_UP_COMMITTED_DONUTS":
                break;

            case "REQUEST_ASSISTANCE_CARD":
            case "COMMIT_REDIRECT_TRAFFIC_CARD":
                PlayAudio(commitCardId);
                break;

            case "UNCOMMIT_ASSISTANCE_CARD":
            case "UNCOMMIT_REDIRECT_TRAFFIC_CARD":
                PlayAudio(uncommitCardId);
                break;

            case "COMMIT_DONUT":
                PlayAudio(commitDonutId);
                break;

            case "UNCOMMIT_DONUT":
                PlayAudio(uncommitDonutId);
                break;

            case "COMMIT_OFFICER_TO_BUST":
                PlayAudio(commitOfficerId);
                break;

            case "UNCOMMIT_OFFICER_TO_BUST":
                PlayAudio(uncommitOfficerId);
                break;

            // Only the form "BUST_ATTEMPTS_FINALIZED\n" is used. For example,
            // "BUST_ATTEMPTS_FINALIZED\3" sets finalBustAttempts to 3. If the number fails to
            // parse, the old count stays but is still frozen.
            case "BUST_ATTEMPTS_FINALIZED":
                if (tokens.Length == 2)
                {
                    int attempts;
                    if (int.TryParse(tokens[1], out attempts))
                    {
                        finalBustAttempts = attempts;
                    }
                    allowAttemptUpdate = false;
                }
                break;
        }

        // Part one mirrors state after every event; in part two the queue processors drive the
        // view.
        if (partOne.activeInHierarchy)
        {
            RebuildState(state);
        }
    }

    /// <summary>
    /// Attaches the card locally before sending the command. The command reads
    /// "REQUEST_ASSISTANCE_CARD\&lt;playerId&gt;\&lt;handIndex&gt;", with hand index 2 giving a
    /// trailing "\2". If PleaseMayI refuses, the next RebuildState returns the card to its hand,
    /// because committedCards will not list it.
    /// </summary>
    public override void AddPoliceCard(PlayerPoliceCard card)
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(dropTarget.ContentTransform);
        committedPoliceCards.Add(card);
        card.AttachToEvent(dropTarget.ContentTransform);
        DeactivateDropTarget();

        UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForBustPunks();

        string commitPoliceCardCommand = "REQUEST_ASSISTANCE_CARD" + "\\" + card.PlayerId + "\\" + card.HandIndex.ToString();
        if (gameScreen.PleaseMayI(commitPoliceCardCommand))
        {

            gameState.SetCommand(commitPoliceCardCommand);
        }
    }



    /// <summary>
    /// Mirror of AddPoliceCard: the card is detached and returned to its hand first, then
    /// UNCOMMIT_ASSISTANCE_CARD is sent with the same player and hand index format.
    /// </summary>
    public override void RemovePoliceCard(PlayerPoliceCard card)
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(dropTarget.ContentTransform);
        committedPoliceCards.Remove(card);
        dropTarget.RemoveCard(card);

        UI.Instance.GameplayScreen.AllPlayersWidget.ReturnCardToHand(card);

        UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForBustPunks();

        string uncommitPoliceCardCommand = "UNCOMMIT_ASSISTANCE_CARD" + "\\" + card.PlayerId + "\\" + card.HandIndex.ToString();
        if (gameScreen.PleaseMayI(uncommitPoliceCardCommand))
        {

            gameState.SetCommand(uncommitPoliceCardCommand);
        }

        
    }

    /// <summary>
    /// Enables drops on the target and shows its highlight; DeactivateDropTarget undoes both, and
    /// AddPoliceCard calls it after each drop.
    /// </summary>
    public override void ActivateDropTarget()
    {
        dropTarget.SetRaycastTargetActive(true);
        dropTargetHighlight.SetActive(true);
    }

    public override void DeactivateDropTarget()
    {
        dropTarget.SetRaycastTargetActive(false);
        dropTargetHighlight.SetActive(false);
    }

    /// <summary>
    /// Handles one queued event per call. The chain continues only through Invoke, the dice-roll
    /// callback, a click on a re-armed punk, or the default branch, which recurses at once. An
    /// empty queue ends the chain.
    /// </summary>
    public override void ProcessNextEventInQueue()
    {
        if (eventQueue.Count > 0)
        {
            string[] tokens = eventQueue.Dequeue();
            string debug = string.Empty;
            foreach (string token in tokens)
            {
                debug += token + "\\";
            }
            Debug.Log("Process event: " + debug);
            // The other dialog handlers are paused while a bust event is being shown.
            UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(false);
            UI.Instance.GameplayScreen.ModalDialogHandler.AllowEventProcessing(false);
            switch (tokens[0])
            {
                // An unparsable or zero roll skips the animation. The text shows one attempt fewer
                // in advance; with finalBustAttempts at 3 it reads 2, and the real decrement
                // happens on BUST_SUCCESS or BUST_FAILURE.
                case "DIE_ROLL":
                    int result = 0;
                    int.TryParse(tokens[1], out result);
                    if (result > 0)
                    {
                        diceRollWidget.gameObject.SetActive(true);
                        diceRollWidget.onFinishedEvent.AddListener(OnDiceRollFinished);
                        diceRollWidget.RollDice(result);
                    }
                    remainingAttemptsText.text = (finalBustAttempts - 1).ToString();
                    break;

                // The front punk is removed and destroyed after 0.5 seconds. With 2 attempts and 3
                // punks, a success leaves 1 and 2, and the next punk becomes bustable after 0.5
                // seconds. The chain then waits for its click instead of an Invoke.
                case "BUST_SUCCESS":
                   PlayAudio(bustSuccessId);
                    BustablePunkWidget punk = bustablePunks[0];
                    bustablePunks.Remove(punk);
                    punk.SetAsBusted();
                    Destroy(punk.gameObject, 0.5f);
                    finalBustAttempts -= 1;
                    punksRemaining -= 1;
                    if (finalBustAttempts > 0 && punksRemaining > 0)
                    {
                        punk = bustablePunks[0];
                        punk.SetBustable(true, 0.5f);
                    }
                    else if (punksRemaining == 0)//special case for last punk, play victory fanfare, if available
                    {
                        AudioItem item = AudioController.GetAudioItem(this.allPunksBustedId);
                        AudioController.Play(this.allPunksBustedId, item.Volume, bustCompleteDelay, 0.0f);
                        Invoke("ProcessNextEventInQueue", bustCompleteDelay + allPunksBustedDelay);
                    }
                    else
                    {
                       Invoke("ProcessNextEventInQueue", bustCompleteDelay);
                    }
                    break;

                // A failure keeps the same punk at the front; it becomes clickable again only if
                // attempts remain.
                case "BUST_FAILURE":
                    PlayAudio(bustFailedId);
                    punk = bustablePunks[0];
                    finalBustAttempts -= 1;
                    if (finalBustAttempts > 0)
                    {
                        punk.AllowClick(true, 0.5f);
                    }
                    else
                    {
                        Invoke("ProcessNextEventInQueue", bustCompleteDelay);
                    }
                    break;

                // The punksAirSupport phase opens the air support dialog on the most recent state,
                // and ProcessEvent later clears airSupporting. Any other phase closes this dialog.
                case "PHASE":
                    switch (tokens[1])
                    {
                        case "punksAirSupport":
                            airSupporting = true;
                            UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(true);
                            UI.Instance.GameplayScreen.AirSupportDialogHandler.Create(gameState.MostRecentState);
                            break;

                        default:
                            UI.Instance.GameplayScreen.MainDialogHandler.DismissCurrentDialog();
                            break;
                    }
                    break;

                case "SET_ACTION_TAKEN":
                case "INJURED":
                    UI.Instance.GameplayScreen.MainDialogHandler.DismissCurrentDialog();
                    break;

                // Events with no part-two effect, such as audio or commit events, are skipped by
                // moving straight to the next one.
                default:
                    ProcessNextEventInQueue();
                    break;
            }
        }
        else
        {
            Debug.Log("empty queue" );
        }
    }

    /// <summary>
    /// Sends DO_BUSTPUNKS and closes all hands, but only when PleaseMayI allows it; nothing changes
    /// locally until the resulting events arrive.
    /// </summary>
    public void Bust()
    {
        string doBustPunksCommand = "DO_BUSTPUNKS";
        if (gameScreen.PleaseMayI(doBustPunksCommand))
        {
            gameState.SetCommand(doBustPunksCommand);
            UI.Instance.GameplayScreen.AllPlayersWidget.CloseAllHands();
        }
    }

    /// <summary>
    /// Sends CANCEL_BUSTPUNKS when allowed. Returning cards is left to the BUST_PUNKS_CANCELED
    /// handler in ProcessEvent.
    /// </summary>
    public void Cancel()
    {
        string cancelBustPunksCommand = "CANCEL_BUSTPUNKS";
        if (gameScreen.PleaseMayI(cancelBustPunksCommand))
        {
            gameState.SetCommand(cancelBustPunksCommand);
            UI.Instance.GameplayScreen.AllPlayersWidget.CloseAllHands();
        }
    }

    void CreateAtPartOne(GameState state)
    {
        partOne.SetActive(true);
        partTwo.SetActive(false);

        // Both handlers stay paused for all of part one; the cancel, air support and closing paths
        // re-enable them.
        UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(false);
        UI.Instance.GameplayScreen.ModalDialogHandler.AllowEventProcessing(false);

        // Fresh lists, so RebuildState starts from nothing and builds all committed visuals from
        // state.
        committedPoliceCards = new List<PlayerPoliceCard>();
        committedDonutCards = new List<MainDialogDonutCard>();
        committedOfficerCards = new List<MainDialogOfficerCard>();

        HardCore.Blackboard.Row game = state.state["game"].First();

        HardCore.Blackboard.Row currentPlayer = game.Get<HardCore.Blackboard.Row>("currentPlayer");
        // The current player is added with their arrest skill. Other players on the same street
        // are added with 1 and false instead.
        int skill = Precinct.Helpers.GetPlayerSkill(currentPlayer, "skill_arrest");
        RectTransform player = AddPlayer(currentPlayer, "arrest", skill, true);
        player.SetParent(dropTarget.ContentTransform, false);

        List<HardCore.Blackboard.Row> players = state.state["players"].Get();
        foreach (HardCore.Blackboard.Row playerRow in players)
        {
            if (playerRow == currentPlayer)
            {
                continue;
            }
            if (playerRow.Get<HardCore.Blackboard.Row>("street") == currentPlayer.Get<HardCore.Blackboard.Row>("street"))
            {
                player = AddPlayer(playerRow, "arrest", 1, false);
                player.SetParent(dropTarget.ContentTransform, false);
            }

        }

        // The support vehicle joins the bust only when it is on the current player's street.
        HardCore.Blackboard.Row supportVehicleStreet = game.Get<HardCore.Blackboard.Row>("supportVehicle");
        if (supportVehicleStreet == currentPlayer.Get<HardCore.Blackboard.Row>("street"))
        {
            RectTransform vehicle = AddSupportVehicle("arrest");
            vehicle.SetParent(dropTarget.ContentTransform, false);
        }

        int punkCount = 0;
        // Stays -1 for special targets, so the gang and murderer hood checks below compare against
        // -1.
        int hood = -1;
        string specialtype = (string)game.Get<HardCore.Blackboard.Text>("targetSpecial");
        if (!string.IsNullOrEmpty(specialtype))
        {
            Debug.Log("busting at : " + specialtype);
            // A special type not listed leaves punkCount at 0.
            switch (specialtype)
            {
                case "RIOT":
                    punkCount = (int)(float)game.Get<HardCore.Blackboard.Number>("specialRiotPunks");
                    break;

                case "JAILBREAK":
                    punkCount = (int)(float)game.Get<HardCore.Blackboard.Number>("specialJailbreakPunks");
                    break;

                case "AMOK":
                    punkCount = (int)(float)game.Get<HardCore.Blackboard.Number>("specialAmokPunks");
                    break;
            }
        }
        else
        {
            hood = (int)(float)game.Get<HardCore.Blackboard.Number>("targetPunks");
            Debug.Log("busting at hood: " + hood);
            punkCount = Precinct.Helpers.PunksInHood(gameState.CurrentState, hood);
        }

        isGang = false;
        List<HardCore.Blackboard.Row> gangs = state.state["activeGangs"].Get();
        foreach (HardCore.Blackboard.Row gang in gangs)
        {
            int h = (int)(float)gang.Get<HardCore.Blackboard.Number>("hood");
            if (h == hood)
            {
                isGang = true;
                break;

            }
        }

        // A missing murdererArrestable key counts as not arrestable.
        HardCore.Blackboard.Bool arrestable = game.Get<HardCore.Blackboard.Bool>("murdererArrestable");
        HardCore.Blackboard.Number murdererHood = game.Get<HardCore.Blackboard.Number>("murdererHood");

        murdererArrestable = arrestable != null ? (bool)arrestable : false;
        murdererPresent = (murdererHood == hood);

        if (murdererPresent)
        {
            GameObject murderer = Instantiate(murdererPrefab);
            murderer.transform.SetParent(punkLayoutTransform, false);
            MainDialogMurderer murMd = murderer.GetComponent<MainDialogMurderer>();
            murMd.SetBustable(murdererArrestable);
        }

        // For example, 3 punks plus a present, arrestable murderer gives 4. A murderer that is
        // present but not arrestable is shown but not counted.
        punksRemaining = punkCount + (murdererArrestable && murdererPresent ? 1 : 0);
        for (int i = 0; i < punkCount; i++)
        {
            GameObject punk = Instantiate(punkPrefab);
            punk.transform.SetParent(punkLayoutTransform, false);
            StaticPunkWidget sp = punk.GetComponent<StaticPunkWidget>();
            if (sp)
            {
                sp.SetSprite(isGang);
            }
        }

        // Shown from the game's current state, while bustChance came from the state passed to
        // Create.
        arrestChanceText.text = Precinct.Helpers.GetArrestChance(gameState.CurrentState).ToString();
        ResizePunkLayout();
        RebuildState(state);
    }

    /// <summary>
    /// Enters part two directly with attempts starting at 0. punksRemaining here is the plain punk
    /// count, and murdererPresent keeps its default false, so no murderer widget is built.
    /// </summary>
    void CreateAtPartTwo(GameState state)
    {
        finalBustAttempts = 0;
        didBust = true;
        punksRemaining = GetPunkCount(gameState.CurrentState);
        MoveToPartTwo(bustChance, GetPunkCount(gameState.CurrentState));
    }

    /// <summary>
    /// When the punk row is wider than its parent, spacing is reduced to spread the overflow over
    /// the gaps. Parent 400, row 460 and 4 children give extra 60 over 3 gaps, so spacing drops by
    /// 20.
    /// </summary>
    void ResizePunkLayout()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(punkLayoutTransform);
        float punkParentWidth = punkParentTransform.rect.width;
        float punkLayoutWidth = punkLayoutTransform.rect.width;

        if (punkLayoutWidth > punkParentWidth)
        {
            float extra = (punkLayoutWidth - punkParentWidth);
            int punkCount = punkLayoutTransform.childCount;
            HorizontalOrVerticalLayoutGroup layout = punkLayoutTransform.GetComponent<HorizontalOrVerticalLayoutGroup>();
            float spacing = layout.spacing;
            float newSpacing = spacing - (extra / (punkCount - 1));
            layout.spacing = newSpacing;
        }
    }

    /// <summary>
    /// Brings part one's widgets in line with state: attempts, committed police cards by index,
    /// donuts and officers by count, and the officer widget's remaining count.
    /// </summary>
    void RebuildState(GameState state)
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(dropTarget.ContentTransform);
        // Once attempts are finalized the stored value wins over the one computed from state.
        if (allowAttemptUpdate)
        {
            finalBustAttempts = Precinct.Helpers.GetArrestAttempts(state);
        }
        attemptText.text = finalBustAttempts.ToString();

        //Cards
        HardCore.Blackboard.Row game = state.state["game"].First();
        List<HardCore.Blackboard.Row> cardRows = (List<HardCore.Blackboard.Row>)game.Get<HardCore.Blackboard.Group<HardCore.Blackboard.Row>>("committedCards");
        // Removals are gathered first because removing from committedPoliceCards inside its own
        // foreach would throw.
        List<PlayerPoliceCard> cardsToRemove = new List<PlayerPoliceCard>();
        foreach (PlayerPoliceCard ppcT in committedPoliceCards)
        {
            int index = (int)(float)ppcT.CardInfo.Get<HardCore.Blackboard.Number>("index");
            if (!cardRows.Exists(delegate (HardCore.Blackboard.Row row) {
                int fn = (int)(float)row.Get<HardCore.Blackboard.Number>("index");
                return index == fn;
            }))
            {
                cardsToRemove.Add(ppcT);
            }
        }

        foreach (PlayerPoliceCard ppcT in cardsToRemove)
        {
            committedPoliceCards.Remove(ppcT);
            UI.Instance.GameplayScreen.AllPlayersWidget.ReturnCardToHand(ppcT);
        }


        // Cards listed in state but not attached locally, such as ones committed by other clients,
        // are looked up by index in the players' hands and attached.
        foreach (HardCore.Blackboard.Row card in cardRows)
        {
             int index = (int)(float)card.Get<HardCore.Blackboard.Number>("index");
            if (!committedPoliceCards.Exists(delegate (PlayerPoliceCard ppc) {
                int fn = (int)(float)ppc.CardInfo.Get<HardCore.Blackboard.Number>("index");
                return index == fn;
            }))
            {
                PlayerPoliceCard ppc = UI.Instance.GameplayScreen.AllPlayersWidget.GetPoliceCard(index);
                if (ppc)
                {
                    committedPoliceCards.Add(ppc);
                    ppc.AttachToEvent(dropTarget.ContentTransform);
                }
                else
                {
                    Debug.LogError("could not find card " + index + " in any hand");
                }
            }
        }

        //Donuts
        HardCore.Blackboard.Number donuts = game.Get<HardCore.Blackboard.Number>("committedDonuts");
        // A missing committedDonuts value counts as 0. With 3 donut widgets and 1 in state, diff
        // is -2 and the first two widgets are destroyed; a positive diff instantiates new ones.
        int nextDonuts = donuts != null ? (int)(float)donuts : 0;
        if (nextDonuts != committedDonutCards.Count)
        {
            int diff = nextDonuts - committedDonutCards.Count;
            if (diff < 0)
            {
                for (int i = 0; i < Mathf.Abs(diff); i++)
                {
                    MainDialogDonutCard donutCard = committedDonutCards[0];
                    committedDonutCards.Remove(donutCard);
                    if (donutCard)
                    {
                        Destroy(donutCard.gameObject);
                    }
                }
            }
            else
            {
                for (int i = 0; i < diff; i++)
                {
                    GameObject donut = Instantiate(donutPrefab);
                    donut.transform.SetParent(dropTarget.ContentTransform, false);
                    MainDialogDonutCard card = donut.GetComponent<MainDialogDonutCard>();
                    committedDonutCards.Add(card);
                }
            }
        }

        //Officers
        List<HardCore.Blackboard.Row> officerRows = (List<HardCore.Blackboard.Row>)game.Get<HardCore.Blackboard.Group<HardCore.Blackboard.Row>>("committedOfficers");
        // Same count-based reconcile as donuts, using the rows of committedOfficers.
        if (officerRows.Count != committedOfficerCards.Count)
        {
            int diff = officerRows.Count - committedOfficerCards.Count;
            if (diff < 0)
            {
                for (int i = 0; i < Mathf.Abs(diff); i++)
                {
                    MainDialogOfficerCard officer = committedOfficerCards[0];
                    committedOfficerCards.Remove(officer);
                    if (officer)
                    {
                        Destroy(officer.gameObject);
                    }
                }
            }
            else
            {
                for (int i = 0; i < diff; i++)
                {
                    GameObject got = Instantiate(officerPrefab);
                    got.transform.SetParent(dropTarget.ContentTransform, false);
                    MainDialogOfficerCard card = got.GetComponent<MainDialogOfficerCard>();
                    committedOfficerCards.Add(card);
                }
            }
        }

        //Check for officer cards
        List<HardCore.Blackboard.Row> officers = state.state["officers"].Where("status", "alive").Get();
        int officerCount = 0;
        HardCore.Blackboard.Row bustPlace = GetBustLocation(state);
        foreach (HardCore.Blackboard.Row officer in officers)
        {
            if (officer.Get<HardCore.Blackboard.Row>("location") == bustPlace)
            {
                officerCount++;
            }
        }
        bool activeOfficerCards = officerCount > 0;
        officerWidget.gameObject.SetActive(activeOfficerCards);
        if (activeOfficerCards)
        {
            officerWidget.SetCount(officerCount - officerRows.Count);
        }
        UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForBustPunks();
        LayoutRebuilder.ForceRebuildLayoutImmediate(dropTarget.ContentTransform);
        
    }

    /// <summary>
    /// Builds the part-two widgets. Each is inserted at the front, so the first created, the
    /// murderer if present, ends at the back, and the last created is the front. For 3 with a
    /// murderer, the list is [punk2, punk1, murderer] and only punk2 is bustable. The murderer is
    /// bustable only when it is alone and arrestable.
    /// </summary>
    void MoveToPartTwo(int bustChance, int totalPunks)
    {
        bustablePunks = new List<BustablePunkWidget>();

        bustChanceText.text = bustChance.ToString();
        remainingAttemptsText.text = finalBustAttempts.ToString();
        partOne.SetActive(false);
        partTwo.SetActive(true);

        bool online = UI.Instance.FlowMan.OnlineMode;
        bool allowSubmitActions = !(online && gameScreen.MyTeam != gameScreen.CurrentPlayerTeam);
        if (murdererPresent)
        {
            totalPunks++;
        }
        for (int i = 0; i < totalPunks; i++)
        {
            BustablePunkWidget punk = null;
            if (i == 0 && murdererPresent)
            {
                GameObject bustPref = Instantiate(bustableMurdererPrefab);
                bustPref.transform.SetParent(bustablePunkParent, false);
                punk = bustPref.GetComponent<BustablePunkWidget>();
                punk.SetParent(this);
                if (!allowSubmitActions)
                {
                    punk.SetBustable(false);
                }
                else
                {
                    if (murdererArrestable)
                    {
                        punk.SetBustable(totalPunks == 1);
                    }
                    else
                    {
                        punk.SetBustable(false);
                    }
                    
                }
                // The murderer text is shown when the murderer cannot be arrested.
                punk.SetMurdererTextActive(!murdererArrestable);
            }
            else
            {
                 GameObject bustPref = Instantiate(bustablePunkPrefab);
                bustPref.transform.SetParent(bustablePunkParent, false);
                punk = bustPref.GetComponent<BustablePunkWidget>();
                punk.SetParent(this);
                punk.SetSprite(isGang);
                if (!allowSubmitActions)
                {
                    punk.SetBustable(false);
                }
                else
                {
                    punk.SetBustable(i == totalPunks - 1);
                }
            }
            bustablePunks.Insert(0, punk);
        }

        diceRollWidget.gameObject.SetActive(false);
        // Spectating clients get no bustable punks; they replay the queued events in the coroutine
        // instead.
        if (!allowSubmitActions)
        {
            StartCoroutine(ProcessOtherPlayerEvents());
        }
    }

    /// <summary>
    /// The listener is removed so that it runs once per roll; then the queue continues after 0.5
    /// seconds.
    /// </summary>
    void OnDiceRollFinished()
    {
        diceRollWidget.onFinishedEvent.RemoveListener(OnDiceRollFinished);
        Invoke("ProcessNextEventInQueue", 0.5f);
    }

    /// <summary>
    /// Same punk count rule as CreateAtPartOne, read from the given state; the murderer is not
    /// included and unknown special types give 0.
    /// </summary>
    int GetPunkCount(GameState state)
    {
        int hood, punkCount;

        HardCore.Blackboard.Row game = state.state["game"].First();
        if (game.Get<HardCore.Blackboard.Text>("targetSpecial") != null && game.Get<HardCore.Blackboard.Text>("targetSpecial") != string.Empty)
        {
            hood = -1;
            string type = (string)game.Get<HardCore.Blackboard.Text>("targetSpecial");
            switch (type)
            {
                case "RIOT":
                    punkCount = (int)(float)game.Get<HardCore.Blackboard.Number>("specialRiotPunks");
                    break;
                case "JAILBREAK":
                    punkCount = (int)(float)game.Get<HardCore.Blackboard.Number>("specialJailbreakPunks");
                    break;
                case "AMOK":
                    punkCount = (int)(float)game.Get<HardCore.Blackboard.Number>("specialAmokPunks");
                    break;
                default:
                    punkCount = 0;
                    break;
            }

        }
        else
        {
            hood = (int)(float)game.Get<HardCore.Blackboard.Number>("targetPunks");
            punkCount = Precinct.Helpers.PunksInHood(state, hood);
        }
        return punkCount;
    }

    /// <summary>
    /// Maps the target to a location row: fixed rows for AMOK and RIOT, a stored row for JAILBREAK,
    /// and "&lt;hood&gt; Hood" for hoods, so hood 3 looks up "3 Hood". Unknown special types give
    /// null.
    /// </summary>
    HardCore.Blackboard.Row GetBustLocation(GameState state)
    {
        HardCore.Blackboard.Row game = state.state["game"].First();
        string type = (string)game.Get<HardCore.Blackboard.Text>("targetSpecial");
        HardCore.Blackboard.Row locationRow = null;
        if (!string.IsNullOrEmpty(type))
        {
            switch (type)
            {
                case "AMOK":
                    locationRow = state.staticData.data["locations"].Where("name", "Police Station").First();
                    break;
                case "RIOT":
                    locationRow = state.staticData.data["streets"].Where("name", "stickel").First();
                    break;
                case "JAILBREAK":
                    locationRow = game.Get<HardCore.Blackboard.Row>("specialJailbreakLocation");
                    break;
                default:
                    locationRow = null;
                    break;
            }
        }
        else
        {
            int hood = (int)(float)game.Get<HardCore.Blackboard.Number>("targetPunks");
            locationRow = state.staticData.data["locations"].Where("name", string.Empty + hood + " Hood").First();
        }

        return locationRow;
    }

    /// <summary>
    /// The spectator replay drains the queue with timed waits instead of clicks. The loop checks
    /// the count on every pass, so events that arrive during a wait are still shown. When the queue
    /// is empty, it re-enables the handlers and closes the dialog.
    /// </summary>
    IEnumerator ProcessOtherPlayerEvents()
    {
        yield return new WaitForSeconds(0.5f);
        if (eventQueue != null)
        {
            bool finishedRoll;
            while (eventQueue.Count > 0)
            {
                string[] tokens = eventQueue.Dequeue();
                string debug = string.Empty;
                foreach (string token in tokens)
                {
                    debug += token + "\\";
                }
                Debug.Log("Process event: " + debug);
                UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(false);
                UI.Instance.GameplayScreen.ModalDialogHandler.AllowEventProcessing(false);
                switch (tokens[0])
                {
                    case "DIE_ROLL":
                        int result = 0;
                        int.TryParse(tokens[1], out result);
                        remainingAttemptsText.text = (finalBustAttempts - 1).ToString();
                        if (result > 0)
                        {

                            // The lambda sets the captured flag when the animation ends, and
                            // WaitUntil resumes the coroutine on that frame.
                            finishedRoll = false;
                            diceRollWidget.gameObject.SetActive(true);
                            diceRollWidget.onFinishedEvent.AddListener(
                                () =>
                                {
                                    finishedRoll = true;
                                    return;
                                }
                            );
                            diceRollWidget.RollDice(result);
                            Debug.Log("roll dice");
                            yield return new WaitUntil(() => { return finishedRoll; });
                            Debug.Log("roll dice finished");
                            yield return new WaitForSeconds(0.5f);
                            Debug.Log("next event");
                        }
                        break;

                    // Unlike the acting path, the punk is destroyed after an explicit wait, and
                    // the fanfare is played after allPunksBustedDelay when the last punk falls.
                    case "BUST_SUCCESS":
                        PlayAudio(bustSuccessId);
                        BustablePunkWidget punk = bustablePunks[0];
                        bustablePunks.Remove(punk);
                        punk.SetAsBusted();
                        yield return new WaitForSeconds(0.5f);
                        Destroy(punk.gameObject);
                        finalBustAttempts -= 1;
                        punksRemaining -= 1;
                        if (punksRemaining == 0)
                        {
                            yield return new WaitForSeconds(allPunksBustedDelay);
                            PlayAudio(allPunksBustedId);
                        }
                        yield return new WaitForSeconds(0.5f);
                        break;

                    // A failure only plays its sound and pauses; the front punk stays in place.
                    case "BUST_FAILURE":
                        PlayAudio(bustFailedId);
                        yield return new WaitForSeconds(0.5f);
                        break;

                    // Waits frame by frame until ProcessEvent clears airSupporting through a
                    // DID_AIRSUPPORT or DID_NOT_AIRSUPPORT event.
                    case "PHASE":
                        switch (tokens[1])
                        {
                            case "punksAirSupport":
                                airSupporting = true;
                                UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(true);
                                while (airSupporting == true)
                                {
                                    yield return null;
                                }
                                break;

                            default:
                                UI.Instance.GameplayScreen.MainDialogHandler.DismissCurrentDialog();
                                break;
                        }
                        break;

                    case "SET_ACTION_TAKEN":
                    case "INJURED":
                        UI.Instance.GameplayScreen.MainDialogHandler.DismissCurrentDialog();
                        break;
                }
            }
        }
        // Reached once the queue is empty, so the dialog closes after the last replayed event.
        UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(true);
        UI.Instance.GameplayScreen.ModalDialogHandler.AllowEventProcessing(true);
        UI.Instance.GameplayScreen.MainDialogHandler.DismissCurrentDialog();
        yield break;
    }
}
