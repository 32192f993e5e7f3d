using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the board's floating icons: each is a SingleIcon on this canvas that follows an object
/// in the world.
/// </summary>
public class RepulsiveIconManager : MonoBehaviour
{
	public GameObject incidentPrefab;

	private readonly List<GameObject> icons = new List<GameObject>();

	/// <summary>
	/// The prefab must carry a SingleIcon. The icon is tied to the target and registered at the
	/// street.
	/// </summary>
	public GameObject AddIconAt(GameObject prefab, GameObject target, string street) {
		GameObject icon = Instantiate(prefab);
		SingleIcon single = icon.GetComponent<SingleIcon>();
		single.Init(target, transform, null, this);
		single.RegisterLocation(street);
		icons.Add(icon);
		return icon;
	}

	/// <summary>
	/// Called by a SingleIcon as it is destroyed.
	/// </summary>
	public void IconIsDead(GameObject icon) {
		icons.Remove(icon);
	}
}
