/*
 * Fades the main camera's ColorCorrectionCurves saturation toward a target over a given time,
 * stepping it each update and clamping at the target; this component adds no network state of its
 * own.
 */
using UnityEngine;
using UnityEngine.Networking;

public class ViewModule : NetModuleBase {

	float saturationFadeDir;
	float saturationTarget;
	float saturation;

	protected override void start () {
		base.start ();
		saturation = 1f;
	}

	protected override void update () {
		base.update ();

		//色彩飽和切換
		if (saturationFadeDir != 0) {
			saturation += saturationFadeDir * Time.deltaTime;
            if (saturationFadeDir > 0 && saturation >= saturationTarget) {
                saturation = saturationTarget;
                saturationFadeDir = 0;
            }else if (saturationFadeDir < 0 && saturation <= saturationTarget) {
                saturation = saturationTarget;
                saturationFadeDir = 0;
            }
            setCamSaturation(saturation);
        }	
	}

	public void toSaturation(float value, float time){
		saturationTarget = value;
		// This is a rate per second: going from 1 to 0 over 2 s gives -0.5, so the target is
		// reached after 2 s.
		saturationFadeDir = (1f / time) * (value - saturation);
	}

	public void setCamSaturation(float value){
		Camera.main.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>().saturation = value;
	}

	private void UNetVersion() {}
	public override bool OnSerialize (NetworkWriter writer, bool forceAll)
	{
		bool b0 = false;
		bool b = base.OnSerialize (writer, forceAll);
		return (b0 || b);
	}
	public override void OnDeserialize (NetworkReader reader, bool initialState)
	{
		base.OnDeserialize (reader, initialState);
	}
}
