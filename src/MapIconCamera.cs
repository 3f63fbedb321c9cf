/*
 * Scales the orthographic size with screen height and mapSize; a 1080-pixel screen with mapSize 10
 * gives 54.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class MapIconCamera : MonoBehaviour {
	Camera _camera;
	public static float mapSize = 10f;
	void Start () {
		_camera = GetComponent<Camera> ();
	}

	void Update () {
		_camera.orthographicSize = Screen.height * 0.005f * mapSize;
	}
}
