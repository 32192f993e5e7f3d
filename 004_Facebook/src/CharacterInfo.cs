/*
 * Stores the display data for one playable character as an editor-created asset. It holds a police
 * id, player sprites, the character's card and bobble-head sprites. Every field is set in the
 * Inspector and exposed only through read-only properties.
 */
using UnityEngine;

[CreateAssetMenu(fileName="CharacterInfo", menuName="Precinct/Character Info", order = 100000)]
public class CharacterInfo : ScriptableObject
{
	[SerializeField] Sprite m_activePlayerSprite;
	[SerializeField] Sprite m_otherPlayerSprite;
	[SerializeField] CharacterCard m_characterCard;
	/// <summary>
	/// The four bobble-head sprites are separate variants; the properties only return them, and
	/// choosing one is left to callers.
	/// </summary>
	[SerializeField] Sprite m_bobbleHead;
	[SerializeField] Sprite m_bobbleHeadYourPlayer;
	[SerializeField] Sprite m_bobbleHeadClickable;
	[SerializeField] Sprite m_bobbleHeadDraggable;
	/// <summary>
	/// Starts as an empty string rather than null until it is set in the Inspector.
	/// </summary>
	[SerializeField] string m_policeId = string.Empty;
	public string policeId { get { return m_policeId; } }
	public Sprite activePlayerSprite { get { return m_activePlayerSprite; } }
	public Sprite otherPlayerSprite { get { return m_otherPlayerSprite; } }
	public CharacterCard characterCard { get { return m_characterCard; } }
	public Sprite bobbleHeadSprite { get { return m_bobbleHead; } }
	public Sprite yourBobbleHeadSprite { get { return m_bobbleHeadYourPlayer; } }
	public Sprite clickableBobbleHeadSprite {  get { return m_bobbleHeadClickable; } }
	public Sprite draggableBobbleHeadSprite {  get { return m_bobbleHeadDraggable; } }
}
