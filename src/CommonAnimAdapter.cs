/*
 * Flips this sprite horizontally to face the parent entity's direction of travel, and passes
 * animation-event calls to attack or doAttack on to the doAttackAct callback.
 */
using UnityEngine;

public class CommonAnimAdapter : MonoBehaviour {
	GameObject parent;
	Vector3 prePos;
	Vector3 originScale;
	protected Animator anim;
	public System.Action doAttackAct;
	// Use this for initialization
	void Start () {
		Entity crt = GetComponentInParent<Entity>();
		parent = crt.gameObject;
		originScale = transform.localScale;
		anim = GetComponent<Animator>();
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 v = parent.transform.position;
		Vector3 shift = v - prePos;
		// A frame with no horizontal movement keeps the current facing.
		if (shift.x < 0){
			Vector3 scale = originScale;
			scale.x = -scale.x;
			transform.localScale = scale;
		}else if (shift.x > 0){
			transform.localScale = originScale;
		}
		prePos = v;
	}

	public void doAttack(){
		if (doAttackAct != null){
			doAttackAct();
		}
	}
	public void attack() {
		doAttack ();
	}
}
