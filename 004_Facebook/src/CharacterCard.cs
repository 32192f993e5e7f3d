/*
 * Stores one character's card as an asset created from the editor menu. It holds portrait and
 * signature sprites, a badge number, a rank and two skills, each exposed through a read-only
 * property.
 */
using UnityEngine;

[CreateAssetMenu(fileName="CharacterCard", menuName="Precinct/Character Card", order = 100000)]
public class CharacterCard : ScriptableObject
{
	[SerializeField] Sprite m_portraitSprite;
	[SerializeField] Sprite m_signatureSprite;
	[SerializeField] string m_badgeNumber;
	[SerializeField] string m_rank;
	/// <summary>
	/// The skills refer to separate CharacterSkill assets, so several cards can point at the same
	/// skill.
	/// </summary>
	[SerializeField] CharacterSkill m_skillOne;
	[SerializeField] CharacterSkill m_skillTwo;

	public Sprite portraitSprite { get { return m_portraitSprite; } }
	public Sprite signatureSprite { get { return m_signatureSprite; } }
	public string badgeNumber { get { return m_badgeNumber; } }
	public string rank { get { return m_rank; } }
	public CharacterSkill skillOne { get { return m_skillOne; } }
	public CharacterSkill skillTwo { get { return m_skillTwo; } }
}
