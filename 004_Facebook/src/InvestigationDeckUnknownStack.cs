/*
 * Builds a face-down stack for a target's investigation deck: one child card per unknown card,
 * each showing that deck's back sprite, with an "xN" count label on top.
 */
using UnityEngine;
using UnityEngine.UI;

public class InvestigationDeckUnknownStack : MonoBehaviour
{
    [SerializeField] GameObject cardPrefab;
    [SerializeField] RectTransform countTransform;
    [SerializeField] Text countText;

    public void SetInfo(string target, int count)
    {
        // For example, a count of 3 shows "x3" and adds three cards, while a count of 0 adds none
        // but still shows "x0".
        countText.text = "x" + count;
        Sprite backSprite = UI.Instance.Assets.GetInvestigationDeck(target).deckBackSprite;
        for (int i = 0; i < count; ++i)
        {
            GameObject go = Instantiate(cardPrefab);
            if (go)
            {
                go.transform.SetParent(transform, false);
                InvestigationDeckUnknownCard unknownCard = go.GetComponent<InvestigationDeckUnknownCard>();
                if (unknownCard)
                {
                    unknownCard.SetSprite(backSprite);
                }
            }
        }
        // Moving the label to the last sibling after the cards are added draws it above them,
        // because later UI siblings render on top.
        countTransform.SetAsLastSibling();
    }
}
