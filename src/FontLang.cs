/*
 * Points the font's replacement at the entry with the given index; indexes past the end of the
 * array leave it unchanged.
 */
using UnityEngine;

[RequireComponent(typeof(UIFont))]
public class FontLang : MonoBehaviour {
	UIFont font;
	public UIFont[] fonts;
	// Use this for initialization
	void Awake () {
		font = GetComponent<UIFont>();
	}
	public void setLang(int i){
		font = GetComponent<UIFont>();
		if (fonts != null && fonts.Length > i){
			font.replacement = fonts[i];
		}
	}
}
