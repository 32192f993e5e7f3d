/*
 * Read-only asset describing one police card type with its sprite, display name and description;
 * UIAssetManager.GetPoliceCardInfo returns the first asset whose type equals the requested string
 * exactly.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PoliceCardInfo", menuName = "Precinct/Police Card Info", order = 100000)]
public class PoliceCardInfo : ScriptableObject {
    [SerializeField]
    private Sprite m_sprite;
    [SerializeField]
    private string m_type = string.Empty;
    [SerializeField]
    private string m_displayName = string.Empty;
    [SerializeField]
    [TextArea(3, 10)]
    private string m_description = string.Empty;

    public string type { get { return m_type; } }
    public string displayName { get { return m_displayName; } }
    public string description { get { return m_description; } }
    public Sprite sprite { get { return m_sprite; } }
}
