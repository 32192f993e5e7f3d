/*
 * Stores one skill's id and text as an asset.
 */
using UnityEngine;

[CreateAssetMenu(fileName="CharacterSkill", menuName="Precinct/Character Skill", order = 100000)]
public class CharacterSkill : ScriptableObject
{
	[SerializeField] string m_id;
	/// <summary>
	/// TextArea gives the text a multi-line Inspector box.
	/// </summary>
	[SerializeField] [TextArea(3,10)] string m_text;

	public string id { get { return m_id; } }
	public string text { get { return m_text; } }
}
