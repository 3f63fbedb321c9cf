/*
 * Keeps the main camera's orthographic size matched to the screen height, recomputing it whenever
 * the height changes, and exposes switches for the stealth overlay, grayscale and antialiasing
 * effects.
 */
using UnityEngine;

public class CamController : MonoBehaviour {
	public int pixelsPerUnit;
	public float scale = 1;
	float screenHeight;
	public UnityStandardAssets.ImageEffects.ScreenOverlay stealthOverlay;
	public UnityStandardAssets.ImageEffects.Grayscale grayscale;
	public UnityStandardAssets.ImageEffects.Antialiasing antialiasing;

	void Start () {
		refresh ();
	}

	void Update () {
        if (screenHeight != Screen.height) {
            refresh();
        }
	}

	public void refresh (){
		screenHeight = Screen.height;
		float camSize = 1080f;
		float viewField = 108f;
		float size2px = camSize / viewField;
		// The formula works out to pixelsPerUnit = height / 10 × scale: a 1080-pixel screen gives
		// 108 × scale, and a 540-pixel screen gives distance 54 and 54 × scale.
		float distance = (camSize - Screen.height) / size2px;
		if (scale <= 0) {
			scale = 0.1f;
		}
		pixelsPerUnit = (int)((viewField - distance) * scale);
		// A zero or negative result leaves the previous orthographic size in place.
		if (pixelsPerUnit <= 0)
			return;
		Camera.main.orthographicSize = screenHeight / (pixelsPerUnit * 2);
	}

	public void setStealthOverlayInt(float value){
		stealthOverlay.intensity = value * 0.2f;
	}

	public void setGrayscaleEnable(bool b){
		grayscale.enabled = b;
	}

	/// <summary>
	/// Values other than 0, 1 or 2 leave the antialiasing component unchanged.
	/// </summary>
	public void setAntialiasing(int i){
		if (i == 0){
			antialiasing.enabled = false;
		}else if (i == 1){
			antialiasing.enabled = true;
			antialiasing.mode = UnityStandardAssets.ImageEffects.AAMode.SSAA;
		}else if (i == 2){
			antialiasing.enabled = true;
			antialiasing.mode = UnityStandardAssets.ImageEffects.AAMode.FXAA3Console;
		}
	}
}
