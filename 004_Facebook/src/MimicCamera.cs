/*
 * Copies the master camera's projection settings onto this object's camera every frame, including
 * in edit mode: orthographic mode and size, field of view and clip planes, but not position or
 * rotation.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class MimicCamera : MonoBehaviour {
	public Camera Master;
	Camera slave;

	public MimicCamera() {}

	void Awake () {
		HardCore.Debug.Assert( Master != null, delegate() { return string.Format("{0} {1} does not have a master!", GetType().FullName, name ); });
		slave = GetComponent<Camera>();
	}

	void Update () {
		if( Master != null && slave != null ) {
			slave.orthographic = Master.orthographic;
			slave.orthographicSize = Master.orthographicSize;
			slave.fieldOfView = Master.fieldOfView;
			slave.nearClipPlane = Master.nearClipPlane;
			slave.farClipPlane = Master.farClipPlane;
		}
	}
}
