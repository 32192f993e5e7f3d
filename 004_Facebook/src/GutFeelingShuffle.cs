/*
 * Runs the card-row shuffle animation for a clue peek in a given context. Create sets the title
 * text for that context. It then reads the peek deck, the two peeked card numbers and the current
 * and previous known-card lists from game state keys suffixed with the context. It spawns one
 * ShuffleCard per entry with a back and a front sprite, and starts ShuffleCoroutine. The coroutine
 * flips cards, reorders siblings, gathers and scatters the cards, and randomises the list order
 * that sets their final slots. Last, it sets IsFinished and raises onFinishedEvent.
 */
using System.Collections;
using System.Collections.Generic;

using HardCore.Blackboard;
using GaldaTec.RulesEngine;
using UnityEngine;
using UnityEngine.Events;

public class GutFeelingShuffle : MonoBehaviour
{
    [SerializeField]
    private GameObject cardPrefab;

    [SerializeField]
    private UnityEngine.UI.Text titleText;

    /// <summary>
    /// Pairs a context key with the title text shown for that context; both values are set in the
    /// inspector.
    /// </summary>
    [System.Serializable]
    public class TitleTextValue
    {
        [SerializeField]
        string m_key = string.Empty;

        [SerializeField]
        string m_value = string.Empty;

        public string key
        {
            get { return m_key; }
        }

        public string value
        {
            get { return m_value; }
        }
    }

    [SerializeField]
    private TitleTextValue[] titleTextValues = null;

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

    private bool isFinished = false;

    /// <summary>
    /// Holds the cards in spawn order until the shuffle sorts the list; after that, each card's
    /// list position fixes its final slot.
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

    public void Create(GameState state, string context)
    {
        isFinished = false;

        // Removes the cards from an earlier run, so the layout holds only this run's cards.
        HelperExtensions.DestroyChildObjects(layoutTransform);

        // Uses the first entry whose key equals context. With no match, the title keeps its
        // previous text.
        foreach (var v in titleTextValues)
        {
            if (v.key == context)
            {
                titleText.text = v.value;
                break;
            }
        }

        cards = new List<ShuffleCard>();

        Row stateRow = state.state["game"].First();

        // The row must hold both peek numbers for this context; each is read as a float and
        // truncated to int.
        int index1 = (int)(float)stateRow.Get<Number>("cluePeekOne_" + context);
        int index2 = (int)(float)stateRow.Get<Number>("cluePeekTwo_" + context);

        var peekDeck = (string)stateRow.Get<Text>("peekDeck_" + context);

        var allCards = (string)stateRow.Get<Text>("cluePeekKnownCards_" + context);
        var oldCards = (string)stateRow.Get<Text>("peekPreviousKnownCards_" + context);

        var newCards = new List<string>(allCards.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
        // indices is built from the two peek cards followed by the current list without its first
        // and last entries, so it has the same count when that list has at least two entries; a
        // peek at a one-card deck has -1 for the second card and only the first is added.
        var indices = new List<string>(newCards.Count);
        var oldIndices = new List<string>(oldCards.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));

        indices.Add(index1.ToString());
        if (index2 != -1)
        {
            indices.Add(index2.ToString());
        }

        // Copies the current list without its first and last entries. Example: "2,-1,-1,6" with
        // peeks 4 and 9 gives indices "4,9,-1,-1".
        for (int i = 1; i < newCards.Count - 1; i++)
        {
            indices.Add(newCards[i]);
        }

        // Reversing the three lists together keeps them aligned and puts the peek entries last. In
        // the example, indices becomes "-1,-1,9,4" and newCards becomes "6,-1,-1,2".
        newCards.Reverse();
        indices.Reverse();
        oldIndices.Reverse();

        InvestigationDeck investigationDeck = UI.Instance.Assets.GetInvestigationDeck(peekDeck);

        for (int i = 0; i < indices.Count; i++)
        {
            var gameObject = GameObject.Instantiate<GameObject>(cardPrefab);

            gameObject.transform.SetParent(layoutTransform, false);

            var card = gameObject.GetComponent<ShuffleCard>();

            cards.Add(card);

            float posX = GetXPosition(layoutPadding, i, indices.Count);

            card.TweenToPosition(new Vector2(posX, 0f), 0f);

            Sprite backSprite = null;
            Sprite frontSprite = null;

            // Each position also reads the previous list, so that list needs at least
            // indices.Count entries, each parsing as an integer.
            int oldIndex = int.Parse(oldIndices[i]);
            int newIndex = int.Parse(indices[i]);
            int cachedIndex = int.Parse(newCards[i]);

            const int faceDownIndex = -1;

            // A previously hidden card shows the deck back. It flips to its peeked card, to the
            // unfound sprite when the deck has no card for that number, or stays on the back when
            // the peek value is -1. A previously seen card gets the same sprite on both sides and
            // does not flip.
            if (oldIndex == faceDownIndex)
            {
                backSprite = investigationDeck.deckBackSprite;

                if (newIndex == faceDownIndex)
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
                if (newIndex == faceDownIndex)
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

            // Only the last two positions carry a perspective index: in the example they get 9 and
            // 4, and the others get -1. When only one peek was added, the second-to-last position
            // carries a copied list value instead.
            if (i >= indices.Count - 2)
            {
                card.SetPerspectiveIndex(newIndex);
            }
            else
            {
                card.SetPerspectiveIndex(faceDownIndex);
            }

            card.SetSprites(backSprite, frontSprite);
        }

        // Refers to the component's own object, since the loop variable is out of scope. It must
        // be active for StartCoroutine to run.
        gameObject.SetActive(true);

        StartCoroutine(ShuffleCoroutine());
    }

    /// <summary>
    /// Centres total slots of width length on zero. Example: total 4 and length 100 give -150, -50,
    /// 50 and 150.
    /// </summary>
    private float GetXPosition(float length, int index, int total)
    {
        return (-((total - 1) / 2f) * length) + (index * length);
    }

    private IEnumerator ShuffleCoroutine()
    {
        // Starts a flip on every card whose flip target differs from its shown sprite; the two
        // waits below let the flips finish.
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

            // The card moves to the sibling slot of the last match in the list, or gets -1 when
            // none matches.
            int newIndex = -1;

            if (cards.FindIndex(hasSameCachedIndex) != -1)
            {
                newIndex = cards.FindLastIndex(hasSameCachedIndex);
            }

            card.SetSiblingIndex(newIndex);
        }

        yield return new WaitForSeconds(midShuffleDelay);

        var capturePoints = new Dictionary<Transform, int>();

        // Records each child's sibling order after the reordering, so the order can be put back
        // after the move.
        foreach (Transform child in layoutTransform)
        {
            capturePoints[child] = child.GetSiblingIndex();
        }

        // Starts every card moving to the centre of the row.
        foreach (var card in cards)
        {
            card.TweenToPosition(Vector2.zero, moveTweenDuration);
        }

        // Gives the x one slot past the right end. With 4 cards and padding 100 this is 250, so
        // maxOffset is 125.
        float rightPos = GetXPosition(layoutPadding, cards.Count, cards.Count);

        float maxOffset = rightPos / 2;
        var rand = new System.Random();

        for (int i = 0; i < cards.Count; i++)
        {
            var card = cards[i];

            bool hasSameCachedIndex(ShuffleCard c) => c.CachedCardIndex == card.PerspectiveIndex;

            // A card with no matching list value has its running centre tween rewritten. It now
            // starts at rightPos and ends at a random x between -maxOffset and maxOffset, keeping
            // the tween's y values.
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

        // The comparer ignores its arguments and redraws until it gets a value below 0.2 or at
        // least 0.8. It therefore returns -1 or 1 with equal chance and never 0. The resulting
        // list order sets each card's final slot below.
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
                    continue;
                }
            }
        });

        // Waits twice the move duration so the gather and scatter tweens can play.
        yield return new WaitForSeconds(moveTweenDuration * 2);

        // Puts every child back at the sibling index recorded before the move.
        foreach (var pair in capturePoints)
        {
            var t = pair.Key;
            var index = pair.Value;

            t.SetSiblingIndex(index);
        }

        // Spreads the cards into the slots of their new list positions.
        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].TweenToPosition(new Vector2(GetXPosition(layoutPadding, i, cards.Count), 0f), moveTweenDuration);
        }

        yield return new WaitForSeconds(moveTweenDuration);

        yield return new WaitForSeconds(postShuffleDelay);

        // Set before the event, so both pollers and listeners see the shuffle as finished.
        isFinished = true;

        onFinishedEvent?.Invoke();
    }
}
