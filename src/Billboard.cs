using UnityEngine;

public class Billboard : MonoBehaviour {

	// Update is called once per frame
	void Update () {
		// Copies the camera's orientation, keeping the object parallel to the view plane.
		var rotation = Camera.main.transform.rotation;
		transform.LookAt (
			transform.position + rotation * Vector3.forward,
			rotation * Vector3.up);
	}
}
