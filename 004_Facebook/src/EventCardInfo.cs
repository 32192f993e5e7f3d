/*
 * Shared configuration asset for event cards: it maps a background color name to a sprite, holds
 * one sprite group for memorandum values and one for incident values, and stores penalty and
 * traffic text. UIAssetManager forwards its event-card background and special-card queries here.
 * Colors arrive as strings and are compared with the enum member's name, so the text "r" matches
 * BackgroundColor.r. Each lookup is a linear scan that stops at the first match and otherwise
 * returns null or false.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "EventCardInfo", menuName = "Precinct/Event Card Info", order = 100000 )]
public class EventCardInfo : ScriptableObject {

    [System.Serializable]
    public class BackgroundSprite {
        [SerializeField]
        private Sprite m_sprite;
        [SerializeField]
        private BackgroundColor m_color;

        public Sprite sprite { get { return m_sprite; } }
        /// <summary>
        /// Converts the enum value to its name so callers can match by string; BackgroundColor.g
        /// yields "g".
        /// </summary>
        public string color { get { return m_color.ToString(); } }
    }

    [System.Serializable]
    public class SpecialBackgroundSprite {
        [SerializeField]
        private Sprite m_sprite;
        [SerializeField]
        private string[] m_values;

        public Sprite sprite { get { return m_sprite; } }
        /// <summary>
        /// Exact, case-sensitive comparison against every configured value; an empty values array
        /// always returns false.
        /// </summary>
        public bool Contains(string value) {
            for (int i = 0; i < m_values.Length; i++) {
                if (m_values[i] == value)
                    return true;
            }
            return false;
        }
    }

    public enum BackgroundColor {
        b,
        y,
        r,
        g
    }

    [SerializeField]
    private BackgroundSprite[] m_backgroundSprites;
    [SerializeField]
    private SpecialBackgroundSprite m_memorandumSprite;
    [SerializeField]
    private SpecialBackgroundSprite m_incidentSprite;
    [SerializeField]
    [TextArea]
    private string m_penaltyInfo = string.Empty;
    [SerializeField]
    [TextArea]
    private string m_trafficInfo = string.Empty;


    public BackgroundSprite[] backgroundSprites { get { return m_backgroundSprites; } }
    public SpecialBackgroundSprite memorandumSprite { get { return m_memorandumSprite; } }
    public SpecialBackgroundSprite incidentSprite { get { return m_incidentSprite; } }
    public string penaltyInfo { get { return m_penaltyInfo; } }
    public string trafficInfo { get { return m_trafficInfo; } }
    public bool CardIsMemo (string special){
        return m_memorandumSprite.Contains (special);
    }
    public bool CardIsIncident (string special){
        return m_incidentSprite.Contains (special);
    }

    /// <summary>
    /// Returns the sprite of the first entry whose color name equals color, so later duplicates of
    /// a color are ignored; an unknown color or empty array gives null.
    /// </summary>
    public Sprite GetBackgroundSprite (string color) {
        for (int i = 0; i < m_backgroundSprites.Length; i++) {
            var info = m_backgroundSprites [i];
            if (info.color == color)
                return info.sprite;
        }
        return null;
    }

    /// <summary>
    /// The memorandum group is checked before the incident group, so a value listed in both gets
    /// the memorandum sprite.
    /// </summary>
    public Sprite GetSpecialBackgroundSprite (string type){
        if (m_memorandumSprite.Contains (type))
            return m_memorandumSprite.sprite;
        if (m_incidentSprite.Contains (type))
            return m_incidentSprite.sprite;
        return null;
    }
}
