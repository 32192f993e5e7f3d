/*
 * Runs a two-stage investigation dialog. In the first stage, police cards, donuts, an unmarked
 * car, nearby players and the support vehicle gather in a drop target, and that stage is resynced
 * from the game state after each event. When DID_INVESTIGATE arrives, it switches to a second
 * stage that lays out the target's known deck and reveals clue results one card at a time. Each
 * event is handled at once in ProcessEvent and also queued. The queue is later replayed one step
 * at a time, or all at once by a coroutine when watching another team online. Create must run
 * first, because it sets target, knownCards and the clue list that the second stage reads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GaldaTec.RulesEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using HardCore.Blackboard;
using Precinct;
using Text = HardCore.Blackboard.Text;

public class InvestigationDeckDialog : AbstractMainDialog
{
    [Header("Parts")]
    [SerializeField] GameObject partOne;
    [SerializeField] GameObject partTwo;
    [Header("Part One")]
    [SerializeField] GameObject donutPrefab;
    [SerializeField] GameObject unmarkedCarPrefab;
    [SerializeField] Image deckImage;
    [SerializeField] InvestigationDeckWidget investigationDeck;
    [SerializeField] InvestigatePoliceCardDropTarget dropTarget;
    [SerializeField] GameObject dragHighlight;
    [SerializeField] UnityEngine.UI.Text attemptText;
    [Header("Part Two")]
    [SerializeField] GameObject investigateCardPrefab;
    [SerializeField] RectTransform layoutTransform;
    [SerializeField] UnityEngine.UI.Text partTwoAttemptText;
    [SerializeField] Image partTwoDeckImage;
    [SerializeField] RectTransform focusedCardTransform;
    [SerializeField] RectTransform goodCardTransform;
    [SerializeField] RectTransform destroyCardTransform;
    [SerializeField] float maxSizePadding = 20;

    /// <summary>
    /// Guards the DID_INVESTIGATE case so the second stage is built once, even if the event is
    /// delivered again.
    /// </summary>
    bool didInvestigate = false;
    /// <summary>
    /// While true, RebuildState recomputes the attempt count from the game state.
    /// INVESTIGATE_ATTEMPTS_FINALIZED clears it, and it is cleared even if the number fails to
    /// parse, so the count can no longer drift.
    /// </summary>
    bool allowAttemptUpdate;
    /// <summary>
    /// Shown in both stages' attempt texts. In the second stage it drops by one for each card
    /// removed or returned to the layout.
    /// </summary>
    int finalInvestigateAttempts = 0;
    /// <summary>
    /// Title and deck index for each CLUE_CARD or BAD_CLUE_CARD event, in arrival order. The index
    /// is -1 when the event carried no index.
    /// </summary>
    List<Tuple<string, int>> clueCards;
    /// <summary>
    /// After MoveToPartTwo, this follows the knownCards order, and element 0 is the card the next
    /// clue event acts on.
    /// </summary>
    List<MainDialogInvestigateCard> investigateCards;
    string target;
    /// <summary>
    /// Comma-separated deck indices for the target, where -1 marks a card not yet known. Read once
    /// in Create and split again in MoveToPartTwo.
    /// </summary>
    string knownCards;

    /// <summary>
    /// Creates the queue and clue list first, because ProcessEvent and RebuildState use them as
    /// soon as the dialog exists. It then picks a stage from the game's phase.
    /// </summary>
    public override void Create(GameState state)
    {
        allowAttemptUpdate = true;

        eventQueue = new Queue<string[]>();
        clueCards = new List<Tuple<string, int>>();
        
        gameState = UI.Instance.GameState;
        gameScreen = UI.Instance.GameplayScreen;

        Row game = ((Query)state.state["game"]).First();
        target = (string)game.Get<Text>("investigateTarget");
        knownCards = (string)game.Get<Text>("knownCards_" + target);

        int myTeam = UI.Instance.GameplayScreen.MyTeam;
        int currentTeam = UI.Instance.GameplayScreen.CurrentPlayerTeam;
        bool onlineMode = UI.Instance.FlowMan.OnlineMode;
        // Buttons are disabled only online while another team is acting. For example, online with
        // myTeam 1 and currentTeam 2 gives false, while offline always gives true.
        bool allow = !(onlineMode && myTeam != currentTeam);
        foreach (Button button in actionButtons)
        {
            button.interactable = allow;
        }

        PostCreate();
        
        string phase = (string)game.Get<Text>("phase");
        // The phase "investigate" means cards are still being committed, and any other phase goes
        // to CreateAtPartTwo.
        if (phase == "investigate")
        {
            CreateAtPartOne(state);
        }
        else
        {
            CreateAtPartTwo(state);
        }
    }
    
    /// <summary>
    /// Every event is queued before being handled, including DID_INVESTIGATE itself.
    /// ProcessNextEventInQueue later skips events it has no case for.
    /// </summary>
    public override void ProcessEvent(string[] tokens, GameState endState)
    {
        eventQueue.Enqueue(tokens);
        
        switch (tokens[0])
        {
            case "DID_INVESTIGATE":
                if (!didInvestigate)
                {
                    didInvestigate = true;
                    // When another team is acting online, the coroutine plays the reveals
                    // automatically. Otherwise, the local player drives them, starting half a
                    // second after the switch.
                    bool pause = UI.Instance.FlowMan.OnlineMode && gameScreen.MyTeam != gameScreen.CurrentPlayerTeam;
                    MoveToPartTwo(pause);
                    if (!pause)
                    {
                        Invoke("ProcessNextEventInQueue", 0.5f);
                    }
                    else
                    {
                        StartCoroutine(ProcessOtherPlayerEvents());
                    }
                }
                break;

            case "CANCELED_INVESTIGATE":
                // On cancel, every committed police card goes back to its owner's hand before the
                // dialog is dismissed.
                foreach (var card in committedPoliceCards)
                {
                    UI.Instance.GameplayScreen.AllPlayersWidget.ReturnCardToHand(card);
                }
                UI.Instance.GameplayScreen.MainDialogHandler.DismissCurrentDialog();
                break;

            case "CLUE_CARD":
            case "BAD_CLUE_CARD":
                // A three-token event carries a deck index; a two-token event keeps -1. For
                // example, CLUE_CARD, "Lead", "4" stores ("Lead", 4).
                int clueIndex = -1;
                if (tokens.Length == 3)
                    clueIndex = int.Parse(tokens[2]);
                string clueTitle = tokens[1];
                clueCards.Add(new Tuple<string, int>(clueTitle, clueIndex));
                break;

            case "USER_ACTION_TAKEN":
                // don't do anything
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

            case "INVESTIGATE_ATTEMPTS_FINALIZED":
                if (tokens.Length == 2)
                {
                    allowAttemptUpdate = false;
                    int attempts;
                    if (int.TryParse(tokens[1], out attempts))
                    {
                        finalInvestigateAttempts = attempts;
                    }
                }
                break;
        }

        // Resyncs only while the first stage is visible. After MoveToPartTwo hides it, committed
        // cards are no longer reconciled.
        if (partOne.activeInHierarchy)
            RebuildState(endState);
    }

    /// <summary>
    /// Attaches the card locally, then asks to send the assistance command, falling back to the
    /// redirect traffic command. If neither is permitted, the card stays attached until a later
    /// RebuildState finds it absent from the state and returns it.
    /// </summary>
    public override void AddPoliceCard(PlayerPoliceCard card)
    {
        committedPoliceCards.Add(card);
        card.AttachToEvent(dropTarget.ContentTransform);
        DeactivateDropTarget();
        UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForBustPunks();
        string message1 = "REQUEST_ASSISTANCE_CARD\\" + card.PlayerId + "\\" + card.HandIndex;
        // The card's index is stored as a Number and is converted to float and then truncated to
        // int, the same way RebuildState compares indices.
        string message2 = "COMMIT_REDIRECT_TRAFFIC\\" + (int)(float)card.CardInfo.Get<Number>("index");
        if (gameScreen.PleaseMayI(message1))
        {
            gameState.SetCommand(message1);
        }
        else if (gameScreen.PleaseMayI(message2))
        {
            gameState.SetCommand(message2);
        }
        LayoutRebuilder.MarkLayoutForRebuild(dropTarget.ContentTransform);
    }

    /// <summary>
    /// Mirrors AddPoliceCard: the card returns to the hand locally first, then the uncommit command
    /// is tried in the same order.
    /// </summary>
    public override void RemovePoliceCard(PlayerPoliceCard card)
    {
        committedPoliceCards.Remove(card);
        dropTarget.RemoveCard(card);
        UI.Instance.GameplayScreen.AllPlayersWidget.ReturnCardToHand(card);
        UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForBustPunks();
        string message1 = "UNCOMMIT_ASSISTANCE_CARD\\" + card.PlayerId + "\\" + card.HandIndex;
        string message2 = "UNCOMMIT_REDIRECT_TRAFFIC\\" + (int)(float)card.CardInfo.Get<Number>("index");
        if (gameScreen.PleaseMayI(message1))
        {
            gameState.SetCommand(message1);
        }
        else if (gameScreen.PleaseMayI(message2))
        {
            gameState.SetCommand(message2);
        }
    }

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
    /// Handles one queued event per call. Clue events highlight the front card and make it
    /// interactive. The next call is scheduled by RemoveRevealedCard or ReturnCardToLayout when
    /// given invokeNext. PHASE dismisses the dialog, and any other event is skipped by recursing,
    /// so a run of non-clue events is consumed in one call.
    /// </summary>
    public override void ProcessNextEventInQueue()
    {
        if (eventQueue.Count > 0)
        {
            string[] tokens = eventQueue.Dequeue();
            string debug = string.Empty;
            foreach (string token in tokens)
                debug += token + "\\";
            
            Debug.Log("Process event: " + debug);
            // Keeps the air support and modal handlers from processing their own events while
            // reveals are in progress. This is repeated on every step.
            UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(false);
            UI.Instance.GameplayScreen.ModalDialogHandler.AllowEventProcessing(false);
            switch (tokens[0])
            {
                case "CLUE_CARD":
                case "BAD_CLUE_CARD":
                    MainDialogInvestigateCard card = investigateCards[0];
                    card.Highlight(true);
                    card.AllowInteraction(true);
                    break;
                    
                case "PHASE":
                    UI.Instance.GameplayScreen.MainDialogHandler.DismissCurrentDialog();
                    break;
                    
                default:
                    ProcessNextEventInQueue();
                    break;
            }
        }
        else
        {
            Debug.Log("empty queue");
        }
    }

    #region PART ONE
    /// <summary>
    /// Sends DO_INVESTIGATE only when the game screen permits it, and closes all hands in that case
    /// only.
    /// </summary>
    public void Investigate()
    {
        string message = "DO_INVESTIGATE";
        if (gameScreen.PleaseMayI(message))
        {
            gameState.SetCommand(message);
            UI.Instance.GameplayScreen.AllPlayersWidget.CloseAllHands();
        }
    }

    public void Cancel()
    {
        string message = "CANCEL_INVESTIGATE";
        if (gameScreen.PleaseMayI(message))
        {
            gameState.SetCommand(message);
            UI.Instance.GameplayScreen.AllPlayersWidget.CloseAllHands();
        }
    }

    /// <summary>
    /// Reconciles committed police cards with the state by deck index in both directions. It then
    /// matches the donut count and refreshes the attempt text and highlights.
    /// </summary>
    void RebuildState(GameState state)
    {
        Row game = ((Query)state.state["game"]).First();
        List<Row> committedCards = game.Get<Group<Row>>("committedCards");
        List<Row> committedRedirectCards = game.Get<Group<Row>>("committedRedirectTrafficCards");
        // Merges the redirect traffic cards in, so a police card counts as committed if its index
        // appears in either list.
        committedCards.AddRange(committedRedirectCards);

        // find cards to remove
        List<PlayerPoliceCard> removals = new List<PlayerPoliceCard>();
        foreach (PlayerPoliceCard card in committedPoliceCards)
        {
            int index = (int)(float)card.CardInfo.Get<Number>("index");
            if (!committedCards.Exists((Row row) =>
            {
                int rowIndex = (int)(float)row.Get<Number>("index");
                return index == rowIndex;
            }))
            {
                removals.Add(card);
            }
        }
        foreach (PlayerPoliceCard card in removals)
        {
            committedPoliceCards.Remove(card);
            UI.Instance.GameplayScreen.AllPlayersWidget.ReturnCardToHand(card);
        }

        // check for new cards to add
        foreach (Row row in committedCards)
        {
            int index = (int)(float)row.Get<Number>("index");
            if (!committedPoliceCards.Exists((PlayerPoliceCard ppc) =>
            {
                int ppcIndex = (int)(float)ppc.CardInfo.Get<Number>("index");
                return index == ppcIndex;
            }))
            {
                // A committed card not yet shown is looked up in the players' hands by index. If
                // none is found, an error is logged and the card is not added.
                PlayerPoliceCard newCard = UI.Instance.GameplayScreen.AllPlayersWidget.GetPoliceCard(index);
                if (newCard)
                {
                    committedPoliceCards.Add(newCard);
                    newCard.AttachToEvent(dropTarget.ContentTransform);
                }
                else
                {
                    Debug.LogError("could not find card " + index + " in any hand");
                }
            }
        }

        // sync up other committed cards
        Number committedDonutsNumber = game.Get<Number>("committedDonuts");
        // A missing committedDonuts value counts as zero.
        int commitedDonuts = (committedDonutsNumber != null) ? (int)(float)committedDonutsNumber : 0;
        // For example, with the state at 1 and 3 shown, the difference is -2 and the first two
        // donut cards are destroyed. With the state at 3 and 1 shown, two donuts are instantiated.
        if (commitedDonuts != committedDonutCards.Count)
        {
            int difference = commitedDonuts - committedDonutCards.Count;
            if (difference < 0)
            {
                for (int i = 0; i < Mathf.Abs(difference); ++i)
                {
                    MainDialogDonutCard card = committedDonutCards[0];
                    committedDonutCards.Remove(card);
                    if (card)
                        Destroy(card.gameObject);
                }
            }
            else
            {
                for (int i = 0; i < difference; ++i)
                {
                    GameObject go = Instantiate(donutPrefab);
                    go.transform.SetParent(dropTarget.ContentTransform, false);
                    MainDialogDonutCard card = go.GetComponent<MainDialogDonutCard>();
                    committedDonutCards.Add(card);
                }
            }  
        }

        if (allowAttemptUpdate)
        {
            // Only before finalization does the count come from the state; afterwards the
            // finalized value is shown unchanged.
            finalInvestigateAttempts = Helpers.GetInvestigateAttempts(state);
        }
        attemptText.text = finalInvestigateAttempts.ToString();
        UI.Instance.GameplayScreen.AllPlayersWidget.RedoHighlightsForInvestigate();
    }

    /// <summary>
    /// Sets the deck back sprite for both stages and builds the known-deck widget from the target's
    /// knownCards string.
    /// </summary>
    void BuildKnownDeck(GameState state)
    {
        Row game = ((Query)state.state["game"]).First();
        string target = (string)game.Get<Text>("investigateTarget");
        InvestigationDeck deck = UI.Instance.Assets.GetInvestigationDeck(target);
        deckImage.sprite = deck.deckBackSprite;
        partTwoDeckImage.sprite = deck.deckBackSprite;
        string knownCards = (string)game.Get<Text>("knownCards_" + target);
        investigationDeck.BuildDeck(target, knownCards);
    }

    /// <summary>
    /// Fills the drop target and then syncs it. It adds the current player at their investigate
    /// skill level, an unmarked car if they drive one, each other player on the same street at
    /// level 1, and the support vehicle if it is on that street.
    /// </summary>
    void CreateAtPartOne(GameState state)
    {
        partOne.SetActive(true);
        partTwo.SetActive(false);

        UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(false);
        UI.Instance.GameplayScreen.ModalDialogHandler.AllowEventProcessing(false);
        // The committed lists are created fresh here, before RebuildState, which reads and fills
        // them.
        committedPoliceCards = new List<PlayerPoliceCard>();
        committedDonutCards = new List<MainDialogDonutCard>();
        Row game = ((Query)state.state["game"]).First();
        Row currentPlayer = game.Get<Row>("currentPlayer");

        int level = Helpers.GetPlayerSkill(currentPlayer, "skill_investigate");
        RectTransform rt = AddPlayer(currentPlayer, "clue", level, true);
        rt.SetParent(dropTarget.ContentTransform, false);
        if ((string)currentPlayer.Get<Text>("car") == "unmarked")
        {
            GameObject go = Instantiate(unmarkedCarPrefab);
            go.transform.SetParent(dropTarget.ContentTransform, false);
        }

        List<Row> players = ((Query)state.state["players"]).Get();
        foreach (Row row in players)
        {
            if (row == currentPlayer)
                continue;
            Row currentStreet = currentPlayer.Get<Row>("street");
            Row playerStreet = row.Get<Row>("street");
            if (playerStreet == currentStreet)
            {
                rt = AddPlayer(row, "clue", 1, false);
                rt.SetParent(dropTarget.ContentTransform, false);
            }
        }

        Row supportVehicleStreet = game.Get<Row>("supportVehicle");
        if (supportVehicleStreet == currentPlayer.Get<Row>("street"))
        {
            rt = AddSupportVehicle("clue");
            rt.SetParent(dropTarget.ContentTransform, false);
        }

        // RebuildState runs after the players are added, so synced police cards and donuts are
        // placed after them in the drop target.
        RebuildState(state);
        BuildKnownDeck(state);
    }
    #endregion

    #region PART TWO
    void CreateAtPartTwo(GameState state)
    {
    }

    /// <summary>
    /// Builds one card per knownCards entry, walking the list in reverse and then reversing the
    /// result. Clue titles are assigned to unknown (-1) entries from the newest clue backwards. For
    /// example, knownCards "-1,-1,5" with clues [A, B] walks 5, then B, then A, and ends as A, B,
    /// 5, so the first clue pairs with the first unknown card.
    /// </summary>
    void MoveToPartTwo(bool otherPlayer)
    {
        partOne.SetActive(false);
        partTwo.SetActive(true);

        partTwoAttemptText.text = finalInvestigateAttempts.ToString();

        InvestigationDeck deck = UI.Instance.Assets.GetInvestigationDeck(target);
        // RemoveEmptyEntries makes an empty knownCards produce no cards instead of failing
        // int.Parse.
        List<string> cardList = new List<string>(knownCards.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
        cardList.Reverse();
        investigateCards = new List<MainDialogInvestigateCard>();
        int clueIndex = clueCards.Count - 1;
        for (int i = 0; i < cardList.Count; ++i)
        {
            GameObject go = Instantiate(investigateCardPrefab);
            go.transform.SetParent(layoutTransform, false);
            MainDialogInvestigateCard card = go.GetComponent<MainDialogInvestigateCard>();
            investigateCards.Add(card);
            Sprite cardSprite = null;
            Sprite clueSprite = null;
            int index = int.Parse(cardList[i]);
            string title = string.Empty;
            // A known index shows that deck card. If the deck has no card for the index, it shows
            // "Nothing Yet" with the unfound sprite. An index of -1 shows the deck back.
            if (index != -1)
            {
                // see if it's a clue card (and set that info)
                InvestigationCard investigationCard = deck.GetInvestigationCard(index);
                if (investigationCard)
                {
                    title = investigationCard.title;
                    cardSprite = investigationCard.sprite;
                }
                else
                {
                    title = "Nothing Yet";
                    cardSprite = deck.unfoundCardSprite;
                }
            }
            else
            {
                cardSprite = deck.deckBackSprite;
            }

            // Only -1 entries among the last clueCards.Count positions of the reversed list
            // receive a clue. These are the first positions in the original order.
            if (i >= (cardList.Count - clueCards.Count) && index == -1)
            {
                title = clueCards[clueIndex].Item1;
                int clueCardIndex = clueCards[clueIndex].Item2;
                if (clueCardIndex != -1)
                {
                    clueSprite = deck.GetInvestigationCard(clueCardIndex).sprite;
                }
                else
                {
                    clueSprite = deck.unfoundCardSprite;
                }
                clueIndex--;
            }

            card.SetInfo(this, cardSprite, clueSprite, title);
            // When watching another team, nothing is highlighted. Otherwise, only the last card
            // built is highlighted, which becomes investigateCards[0] after the reverse. All cards
            // start non-interactive.
            if (otherPlayer)
            {
                card.Highlight(false);
            }
            else
            {
                card.Highlight(i == cardList.Count - 1);
            }
            card.AllowInteraction(false);
        }
        investigateCards.Reverse();
        bool gotOneAlready = false;
        // Only the first "Nothing Yet" card in the final order is flagged as the first bad card.
        foreach (MainDialogInvestigateCard card in investigateCards)
        {
            if (card.CardTitle == "Nothing Yet" && !gotOneAlready)
            {
                gotOneAlready = true;
                card.SetAsFirstBadCard(true);
            }
            else
            {
                card.SetAsFirstBadCard(false);
            }
        }

        ResizeLayout();
    }

    /// <summary>
    /// Converts the target's world position into the card's local space and adds the card's
    /// anchoredPosition. The result is an anchoredPosition that puts the card at the target.
    /// </summary>
    public Vector2 GetFocusedCardPosition(RectTransform rectTransform)
    {
        Vector3 worldPos = focusedCardTransform.position;
        Vector2 pos = rectTransform.InverseTransformPoint(worldPos) + (Vector3)rectTransform.anchoredPosition;
        return pos;
    }

    public Vector2 GetReturnCardToLayoutPosition(RectTransform rectTransform)
    {
        // Aims at the layout's first child, offset by the group's spacing. ReturnCardToLayout then
        // puts the card at the front as the first sibling.
        Vector3 worldPos = layoutTransform.GetChild(0).position;
        Vector2 pos = rectTransform.InverseTransformPoint(worldPos) + (Vector3)rectTransform.anchoredPosition;
        HorizontalLayoutGroup group = layoutTransform.GetComponent<HorizontalLayoutGroup>();
        pos.x += group.spacing;
        return pos;
    }

    public Vector2 GetDestroyCardPosition(RectTransform rectTransform)
    {
        Vector3 worldPos = destroyCardTransform.position;
        Vector2 pos = rectTransform.InverseTransformPoint(worldPos) + (Vector3)rectTransform.anchoredPosition;
        return pos;
    }

    public Vector2 GetGoodCardPosition(RectTransform rectTransform)
    {
        Vector3 worldPos = goodCardTransform.position;
        Vector2 pos = rectTransform.InverseTransformPoint(worldPos) + (Vector3)rectTransform.anchoredPosition;
        return pos;
    }

    /// <summary>
    /// Each removed card uses one attempt. invokeNext schedules the next queued event half a second
    /// later.
    /// </summary>
    public void RemoveRevealedCard(MainDialogInvestigateCard card, bool invokeNext)
    {
        finalInvestigateAttempts--;
        partTwoAttemptText.text = finalInvestigateAttempts.ToString();
        
        if (investigateCards.Contains(card))
            investigateCards.Remove(card);
        
        if (invokeNext)
            Invoke("ProcessNextEventInQueue", 0.5f);
    }

    public void ReturnCardToLayout(MainDialogInvestigateCard card, bool invokeNext)
    {
        finalInvestigateAttempts--;
        partTwoAttemptText.text = finalInvestigateAttempts.ToString();

        // The card returns to the front of the visible layout but moves to the end of
        // investigateCards, so the next clue event acts on the following card.
        card.RectTransform.SetParent(layoutTransform, false);
        card.RectTransform.SetAsFirstSibling();
        if (investigateCards.Contains(card))
        {
            investigateCards.Remove(card);
            investigateCards.Add(card);
        }

        if (invokeNext)
            Invoke("ProcessNextEventInQueue", 0.5f);
    }

    /// <summary>
    /// ContextMenu lets this method be run from the component's menu in the Unity editor.
    /// </summary>
    [ContextMenu("Resize")]
    private void ResizeLayout()
    {
        // Forces a layout rebuild so the rect widths read below already include newly added cards.
        LayoutRebuilder.ForceRebuildLayoutImmediate(layoutTransform);

        // check and see if the spacing needs to be adjusted
        RectTransform parent = layoutTransform.parent as RectTransform;
        if (parent)
        {
            float width = parent.rect.width;
            float actualWidth = layoutTransform.rect.width;
            // Spacing is only ever reduced here. For example, a parent 800 wide, a layout 900 wide
            // and padding 20 give a difference of 120. With 8 children and spacing 10, the new
            // spacing is 10 - 120/6 = -10.
            if (actualWidth + maxSizePadding > width)
            {
                float difference = (actualWidth + maxSizePadding) - width;
                int childCount = layoutTransform.childCount;
                HorizontalOrVerticalLayoutGroup spacingGroup = layoutTransform.GetComponent<HorizontalOrVerticalLayoutGroup>();
                float currentSpacing = spacingGroup.spacing;
                float spacing = currentSpacing - difference / (childCount - 2);
                spacingGroup.spacing = spacing;
            }
        }
    }
    #endregion

    /// <summary>
    /// Slows down the dialog to watch the events that just occurred
    /// </summary>
    IEnumerator ProcessOtherPlayerEvents()
    {
        // give it a small delay before we start processing
        yield return new WaitForSeconds(0.5f);

        // go through and process the events
        if (eventQueue != null)
        {
            // The Focus callback sets finished through the closure, and WaitUntil checks it every
            // frame before moving on.
            bool finished;
            // Drains the whole queue. Events other than clues and PHASE are dropped without any
            // delay.
            while(eventQueue.Count > 0)
            {
                string[] tokens = eventQueue.Dequeue();
                string debug = string.Empty;
                foreach (string token in tokens)
                    debug += token + "\\";
                
                Debug.Log("Process event: " + debug);
                UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(false);
                UI.Instance.GameplayScreen.ModalDialogHandler.AllowEventProcessing(false);
                switch (tokens[0])
                {
                    case "CLUE_CARD":
                    case "BAD_CLUE_CARD":
                        // A destroyed card object fails Unity's object check, so its focus and
                        // wait are skipped.
                        MainDialogInvestigateCard card = investigateCards[0];
                        if (card)
                        {
                            finished = false;
                            card.Focus(delegate () {
                                finished = true;
                            });
                            yield return new WaitUntil(delegate () {
                                return finished;
                            });
                            yield return new WaitForSeconds(0.5f);
                        }
                        break;
                        
                    case "PHASE":
                        // Pauses before dismissing so the last reveal stays on screen for a
                        // moment.
                        yield return new WaitForSeconds(0.5f);
                        UI.Instance.GameplayScreen.MainDialogHandler.DismissCurrentDialog();
                        break;
                }
            }
        }
    }
}
