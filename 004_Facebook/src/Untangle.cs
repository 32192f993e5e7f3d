using UnityEngine;

public class Untangle : MonoBehaviour {

	private SpringJoint2D joint;

	// Use this for initialization
	void Start () {
		// Requires a SpringJoint2D on the same object.
		joint = GetComponent<SpringJoint2D> ();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// When another icon that touches this one is nearer this spring's anchor than this icon is,
	/// less a 0.04 margin, the two swap places.
	/// </summary>
	void OnCollisionStay2D(Collision2D collData) {
		Vector2 myAnchor = new Vector2(transform.position.x, transform.position.y); // coords of my collider (where the icon is)
		Vector2 theirAnchor = new Vector2(collData.transform.position.x, collData.transform.position.y);
		float myMagnitude = (myAnchor - joint.connectedAnchor).magnitude;
		float myLength = myMagnitude - 0.04f;
		float theirMagnitude = (theirAnchor - joint.connectedAnchor).magnitude;

		// Squared lengths are compared; a negative myLength still squares to a positive value.
		if (theirMagnitude*theirMagnitude < myLength*myLength) {
			Vector3 tempPos = collData.transform.position;
			Vector3 myTempPos = transform.position;

			collData.transform.position = myTempPos;
			transform.position = tempPos;

		} else {
			// I'm probably inside them, so I should be closer to their center than my anchor.
		}

	}
}
