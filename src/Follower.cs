/*
 * Copies the target's x and z each LateUpdate, keeping this object's own height.
 */
using UnityEngine;

public class Follower : MonoBehaviour {
	[HideInInspector]
	public GameObject target;
	void LateUpdate(){
		if (target) {
			Vector3 pos = target.transform.position;
			pos.y = transform.position.y;
			transform.position = pos;
		}
	}
}
