/*
 * Read-only asset for one investigation card; InvestigationDeck looks its cards up either by exact
 * title or by this index, and the first match wins.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "InvestigationCard", menuName = "Precinct/Investigation Card", order = 100000)]
public class InvestigationCard : ScriptableObject {
    [SerializeField]
    private int m_index;
    [SerializeField]
    private Sprite m_sprite;
    [SerializeField]
    private string m_title = string.Empty;

    public string title { get { return m_title; } }
    public int index { get { return m_index; } }
    public Sprite sprite { get { return m_sprite; } }
}
