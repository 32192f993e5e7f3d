/*
 * Asset for an unknown-circumstance entry with a sprite, title, modal prefab and display name. It
 * answers UIAssetManager's lookups either by exact type or by whether a given index is in its own
 * index list.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "UnknownCircumstance", menuName = "Precinct/Unknown Circumstance", order = 100000)]
public class UnknownCircumstance : ScriptableObject {
    [SerializeField]
    private int[] m_indices;
    [SerializeField]
    private Sprite m_sprite;
    [SerializeField]
    private GameObject m_modalPrefab;
    [SerializeField]
    private string m_title = string.Empty;
    [SerializeField]
    private string m_type = string.Empty;
    [SerializeField]
    private string m_modalDisplayName = string.Empty;

    public string title { get { return m_title; } }
    public string type { get { return m_type; } }
    public Sprite sprite { get { return m_sprite; } }
    public string modalDisplayName { get { return m_modalDisplayName; } }
    public GameObject modalPrefab { get { return m_modalPrefab; } }

    /// <summary>
    /// True if index appears anywhere in m_indices; an empty list never matches.
    /// </summary>
    public bool Equals (int index) {
        for (int i = 0; i < m_indices.Length; i++) {
            if (m_indices [i] == index)
                return true;
        }
        return false;
    }

    /// <summary>
    /// These Equals overloads take an int or a string rather than object, so they add overloads and
    /// do not override object.Equals.
    /// </summary>
    public bool Equals (string type) {
        return type == this.type;
    }
}
