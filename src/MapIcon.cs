/*
 * Creates a flat sprite under the shared MapIconLayer object and keeps it under this object at
 * height -10 each LateUpdate. The sprite is scaled by MapIconCamera.mapSize times size and
 * destroyed along with this component.
 */
using UnityEngine;

public class MapIcon : MonoBehaviour {
	public static float alpha = 0.3f;
	public string iconDataName;
	/// <summary>
	/// Looked up once by name and shared by all icons; if it is missing, an error is logged and
	/// icons are created at the scene root.
	/// </summary>
	static Transform iconLayer;
	GameObject quad;
	SpriteRenderer spriteRenderer;
	public float size = 1f;

	void Awake(){
		if (iconLayer == null){
			GameObject layer = GameObject.Find("MapIconLayer");
			if (layer == null){
				Debug.LogError("找不到MapIconLayer");
			}else {
				iconLayer = layer.transform;
			}
		}
		quad = new GameObject ();
		quad.transform.parent = iconLayer;
		quad.transform.rotation = Quaternion.Euler (90, 0, 0);
		quad.layer = LayerMask.NameToLayer("MapIcon");
		spriteRenderer = quad.AddComponent<SpriteRenderer> ();
	}

	public void setName(string name){
		quad.name = string.Format("mapIcon_{0}",name);
	}

	public void setVisible(bool b){
		if (quad){
			quad.SetActive(b);
		}
	}

	void LateUpdate () {
		Vector3 pos = transform.position;
		pos.y = -10f;
		quad.transform.position = pos;
		float s = MapIconCamera.mapSize * size;
		quad.transform.localScale = new Vector3(s, s, s);
	}

	public void setIcon(Sprite image){
		spriteRenderer.sprite = image;
	}

	public void setColor(Color color){
		// Every icon uses the shared static alpha, whatever alpha the given color had.
		color.a = alpha;
		spriteRenderer.color = color;
	}

	public void setSize(float size){
		this.size = size;
	}

	void OnDestroy(){
		Destroy (quad);
	}
}
