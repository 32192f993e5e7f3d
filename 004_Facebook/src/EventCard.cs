/*
 * Read-only data asset for one event card, created from the Precinct > Event Card asset menu,
 * whose values are set in the Inspector and exposed only through getters. UIAssetManager keeps an
 * array of these and returns the first card whose index field matches the requested number, so
 * each index should be unique within that array.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "EventCard", menuName = "Precinct/Event Card", order = 100000)]
public class EventCard : ScriptableObject {
    [SerializeField]
    private int m_index;
    [SerializeField]
    private Sprite m_reportSprite;
    [SerializeField]
    private string m_location = string.Empty;
    [SerializeField]
    private string m_block = string.Empty;
    [SerializeField]
    private string m_filingCode = string.Empty;
    [SerializeField]
    private string m_memorandumFrom = string.Empty;
    [SerializeField]
    private string m_incidentClerk = string.Empty;
    /// <summary>
    /// TextArea shows this field as a box of 3 to 10 lines in the Inspector.
    /// </summary>
    [SerializeField]
    [TextArea(3, 10)]
    private string m_specialDescription = string.Empty;

    public int index { get { return m_index; } }
    public Sprite reportSprite { get { return m_reportSprite; } }
    public string location { get { return m_location; } }
    public string block { get { return m_block; } }
    public string filingCode { get { return m_filingCode; } }
    public string memorandumFrom { get { return m_memorandumFrom; } }
    public string incidentClerk { get { return m_incidentClerk; } }
    public string specialDescription { get { return m_specialDescription; } }
}
