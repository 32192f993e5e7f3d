/*
 * Asset grouping investigation cards with a deck-back sprite and a sprite for cards not yet found;
 * UIAssetManager picks a deck by exact id.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "InvestigationDeck", menuName = "Precinct/Investigation Deck", order = 100000)]
public class InvestigationDeck : ScriptableObject {

    [SerializeField]
    private Sprite m_deckBackSprite;
    [SerializeField]
    private Sprite m_unfoundCardSprite;
    [SerializeField]
    private InvestigationCard[] cards;
    [SerializeField]
    private string m_id = string.Empty;

    public string id { get { return m_id; } }
    public Sprite deckBackSprite { get { return m_deckBackSprite; } }
    public Sprite unfoundCardSprite { get { return m_unfoundCardSprite; } }


    /// <summary>
    /// Linear scan by exact title; the first card with that title is returned, or null when none
    /// matches.
    /// </summary>
    public InvestigationCard GetInvestigationCard (string title) {
        for (int i = 0; i < cards.Length; i++) {
            if (cards [i].title == title) {
                return cards [i];
            }
        }
        return null;
    }

    /// <summary>
    /// Same scan keyed on each card's index field, not its position in the array; null when no card
    /// has that index.
    /// </summary>
    public InvestigationCard GetInvestigationCard (int index) {
        for (int i = 0; i < cards.Length; i++) {
            if (cards [i].index == index) {
                return cards [i];
            }
        }
        return null;
    }
}
