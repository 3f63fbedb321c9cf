/*
 * Each LateUpdate, in the editor too, sets the sprite's alpha to its own alpha times the value
 * given to setAlpha, leaving the RGB values as they are.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
[ExecuteInEditMode]
public class ElfColorCtrl : MonoBehaviour, IElfColorCtrl {
	SpriteRenderer sr;
	public float alpha = 1;
	float playerAlpha = 1;
	
	void Awake(){
		sr = GetComponent<SpriteRenderer>();
	}
	
	void LateUpdate(){
		if (sr){
			Color c = sr.color;
			c.a = alpha * playerAlpha;
			sr.color = c;
		}
	}
	#region IElfColorCtrl implementation
	public void setAlpha (float a)
	{
		playerAlpha = a;
	}
	#endregion
}
