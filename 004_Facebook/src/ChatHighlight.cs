using UnityEngine;

/// <summary>
/// Has no behaviour; it only marks an object by the presence of the component.
/// </summary>
public class ChatHighlight : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
