using UnityEngine;

/// <summary>
/// Holds an icon's number badges, one per kind of icon, each named after its kind.
/// </summary>
public class NumberHolder : MonoBehaviour
{
	[SerializeField]
	private GameObject[] badges = new GameObject[0];

	/// <summary>
	/// Shows the badge of that name and hides the others, so a name no badge has ("None") hides
	/// them all.
	/// </summary>
	public void Show(string badge) {
		foreach (GameObject b in badges) {
			b.SetActive(b.name == badge);
		}
	}
}
