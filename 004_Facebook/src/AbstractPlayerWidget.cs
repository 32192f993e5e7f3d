/*
 * Base behaviour for a player panel that ties a player's row of game state to a hand widget, a
 * character card and a portrait button. Create stores the row in cachedPlayerInfo and sets up the
 * child widgets, then calls the subclass's OnCreate. ProcessEvent passes event tokens to
 * OnProcessEvent. Disabling clears the cached row, so the highlight methods do nothing and the id
 * and card queries return false until Create runs again. Queries and card moves are passed to the
 * hand widget, and some of them read fields such as "playerID", "police" and "hand" from the
 * cached row.
 */
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public abstract class AbstractPlayerWidget : MonoBehaviour
{
    [SerializeField]
    protected PlayerHandWidget playerHandWidget = null;
    [SerializeField]
    protected CharacterCardWidget characterCardWidget = null;
    [SerializeField]
    protected LongPressButton portraitButton = null;
    [SerializeField]
    protected GameObject highlight = null;
    [SerializeField]
    protected Image portraitImage = null;

    /// <summary>
    /// Set by Create and cleared by OnDisable; null means the widget has no player bound.
    /// </summary>
    protected Row cachedPlayerInfo = null;
    protected RectTransform rectTransform;

    public RectTransform RectTransform
    {
        get
        {
            // Looks up the component on first access and keeps it for later calls.
            rectTransform = rectTransform ?? GetComponent<RectTransform>();
            return rectTransform;
        }
    }

    public LongPressButton PortraitButton
    {
        get { return portraitButton; }
    }

    //--------------------------------------------------------------------------
    // UNITY METHODS
    //--------------------------------------------------------------------------
    protected virtual void OnDisable()
    {
        cachedPlayerInfo = null;
    }

    //--------------------------------------------------------------------------
    // ABSTRACT METHODS
    //--------------------------------------------------------------------------
    protected abstract void OnCreate(GameState state, Row playerInfo);
    protected abstract void OnProcessEvent(string[] tokens, Database state);

    //--------------------------------------------------------------------------
    // PUBLIC METHODS
    //--------------------------------------------------------------------------
    public void Create(GameState state, Row playerInfo)
    {
        // Both child widgets get their info before the row is cached, and the subclass's OnCreate
        // runs last. Subclasses such as CurrentPlayerWidget read cachedPlayerInfo inside OnCreate,
        // so it must already be set.
        characterCardWidget.SetInfo(state, playerInfo);
        playerHandWidget.SetInfo(state, playerInfo);
        cachedPlayerInfo = playerInfo;
        // The character card starts hidden and is only shown while the portrait is long-pressed.
        characterCardWidget.gameObject.SetActive(false);
        // Registers this panel's rect with the hand's Detector, alongside the hand's own handling.
        playerHandWidget.Detector.AddRectTransform(RectTransform);
        OnCreate(state, playerInfo);
    }

    public void ProcessEvent(string[] tokens, Database state)
    {
        OnProcessEvent(tokens, state);
    }

    /// <summary>
    /// A short click toggles the hand, opening it at the UI's shared hand transform or closing it.
    /// </summary>
    public void OnClick()
    {
        if (playerHandWidget.IsOpen)
        {
            CloseHand();
        }
        else
        {
            OpenHand();
        }
    }

    /// <summary>
    /// Closes an open hand first so the hand and the character card are not shown together. The
    /// card stays open until OnLongPressReleased.
    /// </summary>
    public void OnLongPress()
    {
        if (playerHandWidget.IsOpen)
        {
            CloseHand();
        }
        characterCardWidget.Open(UI.Instance.OpenCharacterCardTransform);
    }

    public void OnLongPressReleased()
    {
        characterCardWidget.Close();
    }

    public void SetHighlight(bool state)
    {
        highlight.SetActive(state);
    }

    public void RedoHighlightsForEmergency()
    {
        if (cachedPlayerInfo != null)
        {
            playerHandWidget.RedoHighlightsForEmergency();
        }
    }

    public void RedoHighlightsForBustPunks()
    {
        if (cachedPlayerInfo != null)
        {
            playerHandWidget.RedoHighlightsForBustPunks();
        }
    }

    public void RedoHighlightsForInvestigate()
    {
        if (cachedPlayerInfo != null)
        {
            playerHandWidget.RedoHighlightsForInvestigate();
        }
    }

    public void RedoHighlightsForAirSupport()
    {
        if (cachedPlayerInfo != null)
        {
            playerHandWidget.RedoHighlightsForAirSupport();
        }
    }

    /// <summary>
    /// Unlike the other Redo methods, this one also opens the hand and switches the panel highlight
    /// on.
    /// </summary>
    public void RedoHighlightsForCarTheft()
    {
        if (cachedPlayerInfo != null)
        {
            OpenHand();
            playerHandWidget.RedoHighlightsForCarTheft();
            highlight.SetActive(true);
        }
    }

    public void RedoHighlightsForDiscard()
    {
        if (cachedPlayerInfo != null)
        {
            playerHandWidget.RedoHighlightsForDiscard();
        }
    }

    public void OpenHand()
    {
        if (!playerHandWidget.IsOpen)
        {
            playerHandWidget.Open(UI.Instance.OpenPlayerHandTransform);
        }
    }

    public void CloseHand()
    {
        if (playerHandWidget.IsOpen)
        {
            playerHandWidget.Close();
        }
    }

    public bool PoliceIdEquals(string policeId)
    {
        if (cachedPlayerInfo != null)
        {
            // Compares against the "id" field of the nested "police" row. It returns false when no
            // player is bound.
            Text id = cachedPlayerInfo.Get<Row>("police").Get<Text>("id");

            return (string)id == policeId;
        }

        return false;
    }

    public bool PlayerIdEquals(string playerId)
    {
        if (cachedPlayerInfo != null)
        {
            Text id = cachedPlayerInfo.Get<Text>("playerID");

            return (string)id == playerId;
        }

        return false;
    }

    /// <summary>
    /// Matches the card's "index" field, not its position in the hand. With hand indices [7, 12,
    /// 3], HasCard(12) is true and HasCard(1) is false.
    /// </summary>
    public bool HasCard(int cardIndex)
    {
        if (cachedPlayerInfo != null)
        {
            List<Row> cards = cachedPlayerInfo.Get<Group<Row>>("hand");

            foreach (Row card in cards)
            {
                int index = (int)card.Get<Number>("index");

                if (index == cardIndex)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public void Discard(PlayerPoliceCard card)
    {
        playerHandWidget.Discard(card);
    }

    public bool AddCardToHand(PlayerPoliceCard card)
    {
        // Callers that do not need the add duration use this overload, which discards it.
        float addTime;
        return AddCardToHand(card, out addTime);
    }

    public bool AddCardToHand(PlayerPoliceCard card, out float addTime)
    {
        // The Unity object check fails for a null or destroyed card. In that case addTime is 0 and
        // false is returned without touching the hand.
        if (card)
        {
            return playerHandWidget.AddCard(card, out addTime);
        }
        addTime = 0;
        return false;
    }

    public void ReturnCard(PlayerPoliceCard card)
    {
        if (card)
        {
            playerHandWidget.ReturnCard(card);
        }
    }

    public Vector2 GetPortraitPosition(RectTransform parent)
    {
        RectTransform portrait = portraitImage.GetComponent<RectTransform>();

        return portrait.GetLocalPointInRectangle(parent);
    }

    public Vector2 GetPlayerHandPosition(RectTransform parent)
    {
        RectTransform hand = playerHandWidget.GetComponent<RectTransform>();
        return hand.GetLocalPointInRectangle(parent);
    }

    public Vector2 GetCardPosition(int cardIndex, RectTransform parent)
    {
        return playerHandWidget.GetCardPosition(cardIndex, parent);
    }

    public PlayerPoliceCard GetPoliceCard(int cardIndex)
    {
        return playerHandWidget.GetPoliceCard(cardIndex);
    }

    /// <summary>
    /// Finds where the given card sits in the player's hand, given as a position in the "hand" list
    /// and returned as the tuple's second item. With hand indices [7, 12, 3] and a card whose index
    /// is 12, the result holds 1. The method returns null when no card matches or when the lookup
    /// yields no player.
    /// </summary>
    public Tuple<string, int> GetIdAndIndexForCard(Row card)
    {
        // Only the card's "index" field is used to identify it during the search.
        int index = (int)card.Get<Number>("index");

        // Search is necessary because cache can sometimes by stale due to pull/push state updates from effects.
        string playerId = cachedPlayerInfo.Get<Text>("playerID");
        // Reads the player again from the live game state by "playerID" instead of using
        // cachedPlayerInfo's hand.
        Row playerInfo = UI.Instance.GameState.CurrentState.state["players"].Where("playerID", playerId).First();
        if(playerInfo != null)
        {
            List<Row> cards = playerInfo.Get<Group<Row>>("hand");

            int searchIndex = 0;
            foreach (Row c in cards)
            {
                int i = (int)c.Get<Number>("index");

                if (i == index)
                {
                    return new Tuple<string, int>(string.Empty, searchIndex);
                }
                searchIndex++;
            }
        }

        return null;
    }

    //--------------------------------------------------------------------------
    // PROTECTED METHODS
    //--------------------------------------------------------------------------
    protected void CheckForAirSupportHighlight()
    {
        GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;

        List<Row> cards = cachedPlayerInfo.Get<Group<Row>>("hand");
        foreach (Row card in cards)
        {
            // Only air support cards are checked; every other card type is skipped.
            string type = card.Get<Text>("type");
            if (type != "airsupport")
            {
                continue;
            }

            int index = (int)card.Get<Number>("index");

            // Builds each air support action string with this card's index. For index 4 one entry
            // is AIR_SUPPORT_BUST_PUNKS\4, because the escaped backslash is a single character.
            string[] possibleActions = new string[] 
                            { 
                                "DO_AIR_SUPPORT_PUNK_PLACEMENT_REROLL\\" + index + "\\1",
                                "AIR_SUPPORT_BUST_PUNKS\\" + index,
                                "AIR_SUPPORT_EMERGENCY\\" + index,
                                "AIR_SUPPORT_STOP_EXPLOSION\\" + index,
                                "AIR_SUPPORT_REROLL_DEDICATED_OFFICER\\" + index
                            };

            foreach (var action in possibleActions)
            {
                // If the gameplay screen allows any of the five actions, the panel is highlighted.
                if (gameplayScreen.PleaseMayI(action))
                {
                    highlight.SetActive(true);
                }
            }

        }
    }
}
