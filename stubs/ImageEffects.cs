// Stand-in for Unity's Standard Assets image effects: the camera effects keep the values the game sets.
namespace UnityStandardAssets.ImageEffects {
	public enum AAMode { SSAA, FXAA3Console }

	public class ScreenOverlay : UnityEngine.MonoBehaviour {
		public float intensity;
	}

	public class Grayscale : UnityEngine.MonoBehaviour {
	}

	public class Antialiasing : UnityEngine.MonoBehaviour {
		public AAMode mode;
	}

	public class ColorCorrectionCurves : UnityEngine.MonoBehaviour {
		public float saturation = 1;
	}
}
