/*
 * Read-only Inspector-authored gang card asset; UIAssetManager.GetGangCard finds it by exact title
 * and returns the first match.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GangCard", menuName = "Precinct/Gang Card", order = 100000)]
public class GangCard : ScriptableObject {
    [SerializeField]
    private Sprite m_sprite;
    [SerializeField]
    private string m_title = string.Empty;
    [SerializeField] [TextArea]
    private string m_description = string.Empty;

    public string title { get { return m_title; } }
    public Sprite sprite { get { return m_sprite; } }
    public string description { get { return m_description; } }
}
