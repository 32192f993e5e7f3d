/*
 * Builds a row of cards from the game state's perspective deck and plays a shuffle animation over
 * them. Create reads the current and previous known-card lists and up to three perspective card
 * numbers. It spawns one ShuffleCard per list entry with a back and a front sprite, then starts
 * ShuffleCoroutine. The coroutine flips cards, reorders siblings, gathers and scatters the cards,
 * and randomises the list order that sets each card's final slot. Last, it sets IsFinished and
 * raises onFinishedEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using HardCore.Blackboard;
using GaldaTec.RulesEngine;
using UnityEngine;
using UnityEngine.Events;

public class FreshPerspectiveShuffle : MonoBehaviour
{
    [SerializeField]
    private GameObject cardPrefab;

    [SerializeField]
    private RectTransform layoutTransform;

    [SerializeField]
    private float layoutPadding = 100f;

    [SerializeField]
    private float preShuffleDelay = 1f;

    [SerializeField]
    private float flipDelay = 0.5f;

    [SerializeField]
    private float midShuffleDelay = 0.5f;

    [SerializeField]
    private float moveTweenDuration = 0.5f;

    [SerializeField]
    private float postShuffleDelay = 1f;

    [SerializeField]
    private UnityEvent onFinishedEvent = null;

    [SerializeField]
    private string shuffleAudioId = string.Empty;

    /// <summary>
    /// False from the start of Create until the last step of ShuffleCoroutine; callers poll it
    /// through IsFinished.
    /// </summary>
    private bool isFinished = false;

    /// <summary>
    /// Holds the cards in spawn order until the shuffle sorts the list; after that, each card's
    /// list position fixes its final slot in the row.
    /// </summary>
    private List<ShuffleCard> cards = null;

    public bool IsFinished
    {
        get { return isFinished; }
    }

    public UnityEvent OnFinishedEvent
    {
        get { return onFinishedEvent; }
    }

    public void Create(GameState state)
    {
        isFinished = false;

        // Removes the cards from any earlier run, so layoutTransform's children are only this
        // run's cards.
        HelperExtensions.DestroyChildObjects(layoutTransform);

        cards = new List<ShuffleCard>();

        var newIndices = new List<int>();

        Row stateRow = state.state["game"].First();

        // Collects perspectiveCard0 to perspectiveCard2 and skips any key the row lacks, so
        // newIndices holds zero to three values.
        for (int i = 0; i < 3; i++)
        {
            string perspectiveKey = "perspectiveCard" + i;

            Number perspectiveNumber = stateRow.Get<Number>(perspectiveKey);

            if (perspectiveNumber != null)
            {
                newIndices.Add((int)(float)perspectiveNumber);
            }
        }

        string perspectiveDeck = (string)stateRow.Get<Text>("perspectiveDeck");

        string allCards = (string)stateRow.Get<Text>("knownCards_" + perspectiveDeck);
        string oldCards = (string)stateRow.Get<Text>("perspectivePreviousKnownCards");

        var newCards = new List<string>(allCards.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
        // indices starts as a copy of the current known cards, and the loop below replaces its
        // first newIndices.Count entries with the perspective numbers, so the list needs at least
        // that many entries.
        var indices = new List<string>(newCards);
        var oldIndices = new List<string>(oldCards.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));

        for (int i = 0; i < newIndices.Count; i++)
        {
            indices[i] = newIndices[i].ToString();
        }

        // Reversing all three lists together keeps them aligned and moves the replaced entries to
        // the end. Example: known cards "-1,-1,5,7" with perspective numbers 3 and 4 give indices
        // "7,5,4,3" and newCards "7,5,-1,-1".
        newCards.Reverse();
        indices.Reverse();
        oldIndices.Reverse();

        int fakeCardCount = 0;

        InvestigationDeck investigationDeck = UI.Instance.Assets.GetInvestigationDeck(perspectiveDeck);

        for (int i = 0; i < indices.Count; i++)
        {
            var gameObject = GameObject.Instantiate<GameObject>(cardPrefab);

            gameObject.transform.SetParent(layoutTransform, false);

            var card = gameObject.GetComponent<ShuffleCard>();

            cards.Add(card);

            // Places the card in its centred slot with a zero-duration tween.
            float posX = GetXPosition(layoutPadding, i, indices.Count);

            card.TweenToPosition(new Vector2(posX, 0f), 0f);

            Sprite backSprite = null;
            Sprite frontSprite = null;

            // The previous list is read at the same position, so it must hold at least as many
            // entries as indices, and each entry must parse as an integer.
            int oldIndex = int.Parse(oldIndices[i]);
            int newIndex = int.Parse(indices[i]);
            int cachedIndex = int.Parse(newCards[i]);

            const int faceDownIndex = -1;

            // A card that was hidden before shows the deck back and gets a flip target. A card
            // already seen gets the same sprite on both sides, so NeedsToFlip stays false and the
            // card does not flip.
            if (oldIndex == faceDownIndex)
            {
                backSprite = investigationDeck.deckBackSprite;

                if (cachedIndex == faceDownIndex)
                {
                    frontSprite = investigationDeck.deckBackSprite;
                }
                else
                {
                    var investigationCard = investigationDeck.GetInvestigationCard(newIndex);

                    if (investigationCard)
                    {
                        frontSprite = investigationCard.sprite;
                    }
                    else
                    {
                        frontSprite = investigationDeck.unfoundCardSprite;
                    }
                }
            }
            else
            {
                if (cachedIndex == faceDownIndex)
                {
                    backSprite = investigationDeck.deckBackSprite;
                }
                else
                {
                    var investigationCard = investigationDeck.GetInvestigationCard(newIndex);

                    if (investigationCard)
                    {
                        backSprite = investigationCard.sprite;
                    }
                    else
                    {
                        backSprite = investigationDeck.unfoundCardSprite;
                    }
                }

                frontSprite = backSprite;
            }

            card.SetCachedCardIndex(cachedIndex);

            // Only the trailing positions, where the perspective numbers landed after the
            // reversal, carry a perspective index. In the example, positions 2 and 3 get 4 and 3,
            // and positions 0 and 1 get -1.
            if (i >= indices.Count - newIndices.Count)
            {
                card.SetPerspectiveIndex(newIndex);

                fakeCardCount++;
            }
            else
            {
                card.SetPerspectiveIndex(faceDownIndex);
            }

            card.SetSprites(backSprite, frontSprite);
        }

        // Here gameObject is the component's own object, because the loop variable is out of
        // scope. The object must be active for StartCoroutine to run the coroutine.
        gameObject.SetActive(true);

        StartCoroutine(ShuffleCoroutine());
    }

    /// <summary>
    /// Centres total slots of width length on zero. Example: total 3 and length 100 give -100, 0
    /// and 100.
    /// </summary>
    private float GetXPosition(float length, int index, int total)
    {
        return (-((total - 1) / 2f) * length) + (index * length);
    }

    private IEnumerator ShuffleCoroutine()
    {
        // Flips every card whose flip sprite differs from its current one; the two waits below
        // give the flips time to play.
        for (int i = 0; i < cards.Count; i++)
        {
            var card = cards[i];

            if (card.NeedsToFlip)
            {
                card.Flip();
            }
        }

        yield return new WaitForSeconds(preShuffleDelay);

        yield return new WaitForSeconds(flipDelay);

        for (int i = 0; i < cards.Count; i++)
        {
            var card = cards[i];

            // Matches cards whose current-list value equals this card's perspective index.
            bool hasSameCachedIndex(ShuffleCard c) => c.CachedCardIndex == card.PerspectiveIndex;

            // The card moves to the sibling slot of the last matching card in the list, or gets -1
            // when no card matches.
            int newIndex = -1;

            if (cards.FindIndex(hasSameCachedIndex) != -1)
            {
                newIndex = cards.FindLastIndex(hasSameCachedIndex);
            }

            card.SetSiblingIndex(newIndex);
        }

        yield return new WaitForSeconds(midShuffleDelay);

        var capturePoints = new Dictionary<Transform, int>();

        // Records each child's sibling order after the reordering, so it can be restored once the
        // cards return to the row.
        foreach (Transform child in layoutTransform)
        {
            capturePoints[child] = child.GetSiblingIndex();
        }

        foreach (var card in cards)
        {
            card.TweenToPosition(new Vector2(0f, 0f), moveTweenDuration);
        }

        // Gives the x one slot past the right end. With 3 cards and padding 100 this is 200, so
        // maxOffset is 100.
        float rightPos = GetXPosition(layoutPadding, cards.Count, cards.Count);

        float maxOffset = rightPos / 2;
        var rand = new System.Random();

        for (int i = 0; i < cards.Count; i++)
        {
            var card = cards[i];

            bool hasSameCachedIndex(ShuffleCard c) => c.CachedCardIndex == card.PerspectiveIndex;

            // A card with no matching list value has its running centre tween rewritten. The tween
            // now starts at rightPos and ends at a random x between -maxOffset and maxOffset, and
            // it keeps its y values.
            if (cards.FindIndex(hasSameCachedIndex) == -1)
            {
                float offset = rand.RandomRangeFloat(0f - maxOffset, maxOffset);

                var tween = card.GetComponent<RectTweenPosition>();

                var from = new Vector2(rightPos, tween.from.y);
                var to = new Vector2(offset, tween.to.y);

                tween.SetFrom(from);
                tween.SetTo(to);
            }
        }

        AudioController.Play(shuffleAudioId);

        // The comparer ignores its arguments and returns in its first pass: -1 or 1 with a 20%
        // chance each, and 0 otherwise. The resulting list order is random, and it sets each
        // card's final slot below.
        cards.Sort((a, b) =>
        {
            while (true)
            {
                float random = rand.RandomRangeFloat();

                if (random < 0.2f)
                {
                    return -1;
                }
                else if (random >= 0.8f)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        });

        // Waits twice the move duration before spreading the cards out again.
        yield return new WaitForSeconds(moveTweenDuration * 2);

        foreach (var pair in capturePoints)
        {
            var t = pair.Key;
            var index = pair.Value;

            t.SetSiblingIndex(index);
        }

        // Moves each card to the slot of its new list position.
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].TweenToPosition(new Vector2(GetXPosition(layoutPadding, i, cards.Count), 0f), moveTweenDuration);
        }

        yield return new WaitForSeconds(moveTweenDuration);

        yield return new WaitForSeconds(postShuffleDelay);

        // Set just before the event, so listeners and pollers both see the shuffle as finished.
        isFinished = true;

        onFinishedEvent?.Invoke();
    }
}
