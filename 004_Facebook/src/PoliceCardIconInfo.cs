/*
 * Asset pairing an icon name and a count with a sprite; UIAssetManager returns the sprite of the
 * first asset whose icon and count both match.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PoliceCardIconInfo", menuName = "Precinct/Police Card Icon Info", order = 100000)]
public class PoliceCardIconInfo : ScriptableObject {
    [SerializeField] [MinValue( 1 )]
    private int m_count;
    [SerializeField]
    private Sprite m_sprite;
    [SerializeField]
    private string m_icon = string.Empty;

    public string icon { get { return m_icon; } }
    public int count { get { return m_count; } }
    public Sprite sprite { get { return m_sprite; } }
    /// <summary>
    /// Both values must match exactly, so an asset with count 1 does not answer a request for count
    /// 2.
    /// </summary>
    public bool Equals (string icon, int count) {
        return icon == m_icon && count == m_count;
    }
}
