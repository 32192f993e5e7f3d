/*
 * Read-only asset for a reward option; UIAssetManager.GetRewardChoice returns the first asset
 * whose type matches exactly.
 */
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu( fileName = "RewardChoice", menuName = "Precinct/Reward Choice", order = 100000 )]
public class RewardChoice : ScriptableObject {

    [SerializeField]
    private Sprite m_sprite;
    /// <summary>
    /// Assets whose serialized data still uses the key m_id load that value into m_type.
    /// </summary>
    [SerializeField]
    [FormerlySerializedAs ("m_id")]
    private string m_type = string.Empty;
    [SerializeField]
    private string m_displayName = string.Empty;
    [SerializeField]
    [TextArea]
    private string m_description = string.Empty;

    public string type { get { return m_type; } }
    public string displayName { get { return m_displayName; } }
    public string description { get { return m_description; } }
    public Sprite sprite { get { return m_sprite; } }
}
