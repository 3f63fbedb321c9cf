using UnityEngine;

public class TestAnimAdapter : MonoBehaviour {
	public Creature crt;
	// Use this for initialization
	void Start () {
		// Set at Start from this object or its parents, overriding any Inspector value.
		crt = GetComponentInParent<Creature>();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
