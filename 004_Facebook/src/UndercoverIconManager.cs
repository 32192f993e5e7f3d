using UnityEngine;

/// <summary>
/// Shows or hides the undercover badge on an icon.
/// </summary>
public class UndercoverIconManager : MonoBehaviour {

	public GameObject UndercoverIcon;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void SetUndercoverIcon(bool on) {
		// UndercoverIcon must be assigned in the inspector or this call throws.
		UndercoverIcon.SetActive(on);
	}
}
