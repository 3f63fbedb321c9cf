/*
 * Moves the main camera each LateUpdate toward one of three points: the target entity's position,
 * a scripted destination, or a jitter point around the target. It then snaps the result to the
 * pixel grid given by CamController.pixelsPerUnit, which must be on the same object. tempPos holds
 * the unsnapped position between frames, and jumpToTarget and jumpToPos set it directly. shake
 * starts a decaying jitter, and moveTo/stopMove switch to constant-speed travel that takes
 * priority over following and shaking. LateUpdate moves nothing while target is null, including
 * scripted moves.
 */
using UnityEngine;
using System;

public class CameraFollow : MonoBehaviour {
	const float OFFSET = 0.0008125f;
	public Entity target;//特定目標
	Transform mainCameraTransform;
	Vector2 tempPos;
	CamController cc;
    public float speed;
    public float minSpeed;
    public float movingSpeed;
    float defaultMovingSpeed;
    bool isShake;
    float shakeFreq;
    float shakeFreqMax;
    float shakeCount;
    float shakeLevel;
    float shakePower;
    float shakeAngle;
    Vector2 tempShakePos;
    float shakeDuration;
    float shakeDecreasing;
    bool isMoving;
    Vector2 moveToPos;

    void Awake(){
		mainCameraTransform = Camera.main.transform;
		tempPos = mainCameraTransform.position;
		cc = GetComponent<CamController>();
        defaultMovingSpeed = movingSpeed;
    }

	void LateUpdate () {
		update ();
	}

	void update(){
		if (target) {
            Vector2 targetPos = Vector2.zero;
            if (isShake){
                shakeCount += Time.deltaTime;
                // The first frame after shake() fires at once, because shakeCount starts equal to
                // freq. Each firing picks a point power/15 units from the target and turns the
                // angle roughly opposite, 180 ± 45 degrees, for the next one.
                if(shakeCount >= shakeFreq){
                    Vector2 shakeV2 = MyUtility.angleToV2(shakeAngle);
                    shakeV2 = shakeV2.normalized;
                    shakeV2 = shakeV2 * shakePower / 15f;
                    targetPos = target.pos;
                    shakeAngle = (shakeAngle + 180 + UnityEngine.Random.Range(-45,45)) % 360;
                    tempShakePos = targetPos + shakeV2;
                    shakeCount = 0;
                }

                targetPos = tempShakePos;

                if (shakePower > 0){
                    shakePower -= Time.deltaTime * shakeDecreasing;
                    // shakeFreq grows by its own value times deltaTime, so the gap between jitter
                    // points lengthens exponentially until it is capped at twice its start; for
                    // example, 0.05 rises to at most 0.1.
                    shakeFreq += Time.deltaTime * shakeFreq;
                    if (shakeFreq > shakeFreqMax){
                        shakeFreq = shakeFreqMax;
                    }
                    shakeDuration -= Time.deltaTime;
                    if (shakeDuration < 0){
                        isShake = false;
                    }
                }else {
                    isShake = false;
                }                               
            }else {
                targetPos = target.pos;
            }

			Vector3 pos = mainCameraTransform.position;
            float currSpeed = 0;

            if (isMoving){
                currSpeed = movingSpeed;
                tempPos = Vector2.MoveTowards(tempPos, moveToPos, currSpeed * Time.deltaTime);
            }else if (isShake) {
                Vector2 shake = targetPos - tempPos;
                currSpeed = shake.magnitude * shakePower;
                if (currSpeed < minSpeed){
                    currSpeed = minSpeed;
                }
                tempPos = Vector2.MoveTowards(tempPos, targetPos, currSpeed * Time.deltaTime);
            }else {
                Vector2 dis = targetPos - tempPos;
                // Speed proportional to distance eases the approach: with speed 5 and a 2-unit gap
                // the camera moves at 10 units per second, slowing as it closes, while minSpeed
                // keeps it from stalling short of the target.
                currSpeed = dis.magnitude * speed;
                if (currSpeed < minSpeed){
                    currSpeed = minSpeed;
                }
                tempPos = Vector2.MoveTowards(tempPos, targetPos, currSpeed * Time.deltaTime);
            }
			float ppu = cc.pixelsPerUnit;
			// With 54 pixels per unit, x = 1.01 becomes round(54.54) / 54 = 55 / 54 ≈ 1.0185
			// before OFFSET is added.
			pos.x = (Mathf.Round (tempPos.x * ppu) / ppu) + OFFSET;
			pos.y = (Mathf.Round (tempPos.y * ppu) / ppu) + OFFSET;
			mainCameraTransform.position = pos;
		}
	}

	public void jumpToTarget(){
		if (target) {
			Vector3 pos = mainCameraTransform.position;
			tempPos.x = target.pos.x;
			tempPos.y = target.pos.y;
			float ppu = cc.pixelsPerUnit;
			pos.x = (Mathf.Round (tempPos.x * ppu) / ppu) + OFFSET;
			pos.y = (Mathf.Round (tempPos.y * ppu) / ppu) + OFFSET;
			mainCameraTransform.position = pos;
			// Here tempPos takes the snapped position including OFFSET, whereas jumpToPos keeps
			// the unsnapped value.
			tempPos = pos;
		}else {
			Debug.LogWarning("camera follow 's target is null");
		}
	}

    public void jumpToPos(Vector2 targetPos) {
        Vector3 pos = mainCameraTransform.position;
        tempPos = targetPos;
        float ppu = cc.pixelsPerUnit;
        pos.x = (Mathf.Round(tempPos.x * ppu) / ppu) + OFFSET;
        pos.y = (Mathf.Round(tempPos.y * ppu) / ppu) + OFFSET;
        mainCameraTransform.position = pos;
    }

    public void shake(float duration, float power, float freq) {
        isShake = true;
        shakeCount = freq;
        shakeFreq = freq;
        shakeFreqMax = freq * 2;
        shakePower = power;
        shakeDuration = duration;
        shakeAngle = UnityEngine.Random.Range(0,360);
        // Power falls linearly to zero over the duration, so the timer and the power run out
        // together; power 3 over 0.5 s drops by 6 per second.
        shakeDecreasing = power / duration;
    }

    /// <summary>
    /// Jumps to fromPos, then LateUpdate moves at the given constant speed toward toPos until
    /// stopMove is called.
    /// </summary>
    public void moveTo(Vector2 fromPos, Vector2 toPos, float speed) {
        isMoving = true;
        moveToPos = toPos;
        jumpToPos(fromPos);
        // The speed stays in effect after the move ends, until resetMovingSpeed restores the value
        // captured in Awake.
        movingSpeed = speed;
    }

    public void resetMovingSpeed() {
        movingSpeed = defaultMovingSpeed;
    }

    public void stopMove() {
        isMoving = false;
    }
}
