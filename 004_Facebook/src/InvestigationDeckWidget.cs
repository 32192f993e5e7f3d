/*
 * Lays out a deck's known cards as a row under deckCardTransform. Each known card shows its
 * sprite, and all unknown entries collapse into one stack that carries their count. The
 * one-argument BuildDeck reads the deck's list from the current game state and forwards it. The
 * two-argument BuildDeck parses the list and rebuilds the children. When autoResize is set, it
 * also shrinks the layout spacing so the row fits its parent.
 */
using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class InvestigationDeckWidget : MonoBehaviour
{
    [SerializeField]
    private GameObject knownCardPrefab;

    [FormerlySerializedAs("unknownCardsPrefab")]
    [SerializeField]
    private GameObject unknownCardsPrefab;

    [SerializeField]
    private RectTransform deckCardTransform;

    [SerializeField]
    private bool autoResize = true;

    [SerializeField]
    private float maxSizePadding = 20f;

    private RectTransform rectTransform;

    public void BuildDeck(string target)
    {
        UnityGameState state = UI.Instance.GameState;
        string currentCards = (string)state.CurrentState.state["game"].First().Get<HardCore.Blackboard.Text>("knownCards_" + target);
        BuildDeck(target, currentCards);
    }

    public void BuildDeck(string target, string knownCards)
    {
        // Example: "3,-1,5,-1" gives indicesToDisplay [3,-1,5] with unknownCount 2. After the
        // reversal, the row shows card 5, a stack of 2, then card 3. Each entry must parse as an
        // integer.
        var componentCards = knownCards.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        int unknownCount = 0;
        var indicesToDisplay = new System.Collections.Generic.List<int>();
        for(int i = 0; i < componentCards.Length; ++i)
        {
            int value = int.Parse(componentCards[i]);
            if(value != -1)
            {
                indicesToDisplay.Add(value);
            }
            else
            {
                if(unknownCount == 0)
                {
                    indicesToDisplay.Add(-1);//unknown card or cards
                }
                ++unknownCount;
            }
        }
        HelperExtensions.DestroyChildObjects(deckCardTransform);
        indicesToDisplay.Reverse();
        foreach (int indexForItem in indicesToDisplay)
        {
            if(indexForItem != -1)//known card
            {
                AddKnownCard(target, indexForItem);
            }
            else
            {
                // The single placeholder receives the unknown count gathered over the whole list.
                AddUnknownCards(target, unknownCount);
            }
        }
        if(autoResize)
        {
            ResizeLayout();
        }
    }

    private void AddKnownCard(string target, int index)
    {
        var data = UI.Instance.Assets.GetInvestigationDeck(target);
        // A card the deck has no entry for falls back to the deck's unfound sprite.
        InvestigationCard cardInfo = data.GetInvestigationCard(index);
        Sprite newSprite = null;
        if (cardInfo)
        {
            newSprite = cardInfo.sprite;
		}
		else
        {
            newSprite = data.unfoundCardSprite;
        }
        GameObject newItem = GameObject.Instantiate<GameObject>(knownCardPrefab);
        newItem.transform.SetParent(deckCardTransform, false);

        InvestigationDeckKnownCard knownCard = newItem.GetComponent<InvestigationDeckKnownCard>();
        knownCard.SetSprite(newSprite);
    }

    private void AddUnknownCards(string target, int count)
    {
        GameObject newItem = GameObject.Instantiate<GameObject>(unknownCardsPrefab);
        if (newItem)
        {
            var components = newItem.GetComponent<InvestigationDeckUnknownStack>();
            if (components)
            {
                components.SetInfo(target, count);
            }
            newItem.transform.SetParent(deckCardTransform, false);
        }
    }

    [ContextMenu("Resize")]
    private void ResizeLayout()
    {
        // Fetches the RectTransform once and then reuses it.
        rectTransform = rectTransform ?? GetComponent<RectTransform>();

        // force layout rebuild so we can get the proper size
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);

        // Shrinks only when the widget has a RectTransform parent and its width plus
        // maxSizePadding exceeds that parent's width.
        if (rectTransform.parent is RectTransform parent)
        {
            float parentWidth = parent.rect.width;

            float width = rectTransform.rect.width;

            if (width + maxSizePadding > parentWidth)
            {
                float widthDiff = (width + maxSizePadding) - parentWidth;

                int count = rectTransform.childCount;

                var horizontalLayoutGroup = rectTransform.GetComponent<HorizontalOrVerticalLayoutGroup>();

                float spacing = horizontalLayoutGroup.spacing;

                // Spreads the overflow over count minus two gaps. Example: width 900, padding 20
                // and parent 800 give widthDiff 120; with 5 children, spacing drops by 40. The
                // layout group must be on this same object.
                float newSpacing = spacing - widthDiff / (count - 2);

                horizontalLayoutGroup.spacing = newSpacing;
            }
        }
    }
}
