using System;
using UnityEngine;
using UnityEngine.Networking;

// Inspector label of a field (the editor reads it; the game does not).
public class ShowInInspectorAttribute : Attribute {
	public ShowInInspectorAttribute(string label, string field = null, bool a = false, bool b = false) {
	}
}

public interface IElfColorCtrl {
	void setAlpha(float a);
}

public enum DisCompare { Less }

public static class MyUtility {
	// Degrees clockwise from up, 0..360: right is 90, down 180.
	public static float v2ToAngle(Vector2 v) {
		float a = MathF.Atan2(v.x, v.y) * 180 / MathF.PI;
		return a < 0 ? a + 360 : a;
	}

	public static Vector2 angleToV2(float angle) {
		angle *= MathF.PI / 180;
		return new Vector2(MathF.Sin(angle), MathF.Cos(angle));
	}

	public static float random(float min, float max) {
		return UnityEngine.Random.Range(min, max);
	}
}

public class NetModuleBase : NetworkBehaviour {
	void Start() {
		start();
	}

	void Update() {
		update();
	}

	protected virtual void start() {
	}

	protected virtual void update() {
	}
}
