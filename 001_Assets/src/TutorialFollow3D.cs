/*
 * Each frame, sets this object's local position to the followed transform's screen point, measured
 * from the screen centre and halved.
 */
using UnityEngine;

public class TutorialFollow3D : MonoBehaviour {

	public Transform objectToFollow;
	public Vector3 screenPoint;
	public Vector3 cameraOffset;

	void Start () {
		 cameraOffset = new Vector3(Screen.width,Screen.height,0)/2f;
	}

	void Update () {
		screenPoint = (Camera.main.WorldToScreenPoint(objectToFollow.position) - cameraOffset)/2f;
		transform.localPosition = screenPoint;
	}
}
