using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// Shows an investigation deck being shuffled: its cards, face up where known, turn face down,
/// gather in the middle and spread out again in a new order.
/// </summary>
public class ShuffleWidget : MonoBehaviour
{
    [SerializeField]
    private GameObject cardPrefab = null;

    [SerializeField]
    private RectTransform layoutTransform = null;

    [SerializeField]
    private float layoutPadding = 100f;

    [SerializeField]
    private float flipDelay = 0.5f;

    [SerializeField]
    private float moveTweenDuration = 0.5f;

    [SerializeField]
    private float postShuffleDelay = 1f;

    [SerializeField]
    private string shuffleAudioId = string.Empty;

    private bool isFinished = false;

    public bool IsFinished
    {
        get { return isFinished; }
    }

    /// <summary>
    /// knownCards is the deck's known status from the SHUFFLE event: comma-separated card indices,
    /// -1 for a card nobody has seen.
    /// </summary>
    public void Shuffle(string targetDeck, string knownCards)
    {
        isFinished = false;

        HelperExtensions.DestroyChildObjects(layoutTransform);

        InvestigationDeck investigationDeck = UI.Instance.Assets.GetInvestigationDeck(targetDeck);
        var indices = knownCards.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        var cards = new List<ShuffleCard>();

        for (int i = 0; i < indices.Length; i++)
        {
            var card = GameObject.Instantiate<GameObject>(cardPrefab).GetComponent<ShuffleCard>();
            card.transform.SetParent(layoutTransform, false);
            card.TweenToPosition(new Vector2(GetXPosition(i, indices.Length), 0f), 0f);

            int index = int.Parse(indices[i]);
            InvestigationCard known = index == -1 ? null : investigationDeck.GetInvestigationCard(index);
            Sprite face = known ? known.sprite : index == -1 ? investigationDeck.deckBackSprite : investigationDeck.unfoundCardSprite;
            card.SetSprites(face, investigationDeck.deckBackSprite);
            cards.Add(card);
        }

        gameObject.SetActive(true);

        StartCoroutine(ShuffleCoroutine(cards));
    }

    /// <summary>
    /// Centres total cards around zero, as the other shuffles do.
    /// </summary>
    private float GetXPosition(int index, int total)
    {
        return (-((total - 1) / 2f) * layoutPadding) + (index * layoutPadding);
    }

    private IEnumerator ShuffleCoroutine(List<ShuffleCard> cards)
    {
        foreach (var card in cards.Where(c => c.NeedsToFlip))
        {
            card.Flip();
        }

        yield return new WaitForSeconds(flipDelay);

        foreach (var card in cards)
        {
            card.TweenToPosition(Vector2.zero, moveTweenDuration);
        }

        AudioController.Play(shuffleAudioId);

        yield return new WaitForSeconds(moveTweenDuration);

        var rand = new System.Random();
        cards = cards.OrderBy(c => rand.Next()).ToList();

        for (int i = 0; i < cards.Count; i++)
        {
            cards[i].TweenToPosition(new Vector2(GetXPosition(i, cards.Count), 0f), moveTweenDuration);
        }

        yield return new WaitForSeconds(moveTweenDuration + postShuffleDelay);

        isFinished = true;
    }
}
