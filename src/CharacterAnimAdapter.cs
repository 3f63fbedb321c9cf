/*
 * Drives a character's animation through three child objects (front, side, back), each with its
 * own SpriteRenderer and Animator. Only the child matching the current facing is drawn, but
 * parameters, triggers and speed go to all three so they stay in step. setDir chooses the child
 * from an angle and mirrors the side view for a fourth facing by negating x scale. An ActTimer
 * given to setActTimer calls onPlay and onActPhase, which scale animator speed so a
 * one-sixth-second clip fills each phase. repeatTrigger re-fires a trigger at a fixed rate from
 * Update.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterAnimAdapter : MonoBehaviour {
	private const int FRONT = 0;
	private const int SIDE = 1;
	private const int BACK = 2;
	public readonly string[] DIR_NAME = new string[]{"Front", "Side", "Back"};
	/// <summary>
	/// The value -1 means no facing yet, so the first setDir always applies; 3 is the mirrored side
	/// facing.
	/// </summary>
	int dir = -1;
	public RuntimeAnimatorController front;
	public RuntimeAnimatorController side;
	public RuntimeAnimatorController back;
	[HideInInspector]
	public float size = 1.0f;
	/// <summary>
	/// Animator speeds are scaled against this clip length: a phase lasting 0.5 s gives speed (1/6)
	/// / 0.5 ≈ 0.33.
	/// </summary>
	public const float STANDARD_ACT_TIME = 1f/6f;
	bool isLoopAnim;
	float actCount;
	[HideInInspector]
	public GameObject[] child;
	[HideInInspector]
	public SpriteRenderer[] sprites;
	[HideInInspector]
	public Animator[] anims;
	ActTimer actTimer;
	List<RepeatTrigger> triggerList = new List<RepeatTrigger>();
	class RepeatTrigger{
		public string str;
		public float rate;
		public int count;
		public float timer;
	}
	void Awake(){
		// The root's own renderer and animator are removed so that only the per-direction children
		// draw and animate.
		Destroy(GetComponent<SpriteRenderer>());
		Destroy(GetComponent<Animator>());
		setupChild ();
		setDir (Vector2.right);
	}
	void Update(){
		// The loop runs backwards so that RemoveAt does not skip entries. A trigger added with
		// count 3 fires once immediately and twice more from here, rate seconds apart; when count
		// reaches 0 it is removed instead of firing.
		for (int i = triggerList.Count - 1; i >= 0; i --){
			RepeatTrigger r = triggerList[i];
			r.timer += Time.deltaTime;
			if (r.timer >= r.rate){
				r.timer = 0;
				r.count--;
				if (r.count > 0){
					setTrigger(r.str);
				}else {
					triggerList.RemoveAt(i);
				}
			}
		}
	}
	public void setActTimer(ActTimer at){
		if (at == null){
			Debug.LogError("actTimer is Null");
			return;
		}
		actTimer = at;
		// onActPhase is added to the event, while onPlay replaces the timer's single callback.
		actTimer.onActPhase += onActPhase;
		actTimer.onPlay = onPlay;
	}

	void setupChild(){
		child = new GameObject[3];
		sprites = new SpriteRenderer[3];
		anims = new Animator[3];
		for (int i = 0; i < 3; i ++){
			GameObject one = new GameObject(DIR_NAME[i]);
			one.transform.parent = transform;
			one.transform.localPosition = Vector3.zero;
			sprites[i] = one.AddComponent<SpriteRenderer>();
			sprites[i].enabled = false;
			anims[i] = one.AddComponent<Animator>();
			child[i] = one;
		}
		anims [FRONT].runtimeAnimatorController = front;
		anims [SIDE].runtimeAnimatorController = side;
		anims [BACK].runtimeAnimatorController = back;
	}

	//設定攻擊的時間
	// attack_pre & play & post
	void onActPhase(int phase){
		// If no case below applies, animSpeed stays at -1 and the current speed is left unchanged.
		float animSpeed = -1;
		float actTime = 1;
		// With three acts, phase 0 fits the clip to timeArr[1] and phase 1 to timeArr[2], unless
		// looping keeps speed 1. With two acts only phase 0 acts, using timeArr[2] and firing
		// t_cast_end. A duration of 0 becomes 0.01 s, giving a speed of about 16.7.
		if (actCount == 3){
			//有施法階段
			if (phase == 0){
				actTime = actTimer.timeArr[1];
				if (actTime == 0){
					actTime = 0.01f;
				}
				animSpeed = STANDARD_ACT_TIME / actTime;
			}
			if (phase == 1){
				if (isLoopAnim){
					animSpeed = 1;
				}else {
					actTime = actTimer.timeArr[2];
					if (actTime == 0){
						actTime = 0.01f;
					}
					animSpeed = STANDARD_ACT_TIME / actTime;
				}
			}
		}else if (actCount == 2){
			if (phase == 0){
				actTime = actTimer.timeArr[2];
				if (actTime == 0){
					actTime = 0.01f;
				}
				animSpeed = STANDARD_ACT_TIME / actTime;
				setTrigger("t_cast_end");
			}
		}
		if (phase == 2){
			animSpeed = 1;
		}
		if (animSpeed >= 0){
			setSpeed (animSpeed);
		}
	}

	void onPlay(){
		float actTime = actTimer.timeArr[0];
		if (actTime == 0){
			actTime = 0.01f;
		}
		float animSpeed = STANDARD_ACT_TIME / actTime;
		if (isLoopAnim){
			animSpeed = 1;
		}
		setSpeed (animSpeed);
	}

	/// <summary>
	/// The loop flag and act count decide which branches onActPhase and onPlay take.
	/// </summary>
	public void setActTime(float[] _actTimeArr, int actCount = 3, bool loop = false){
		isLoopAnim = loop;
		this.actCount = actCount;
	}
	public void setSize(float size){
		this.size = size;
		// Facing 3 is the mirrored side view, so the size goes on with a negative x.
		if (dir == 3){
			transform.localScale = new Vector3 (-size, size, size);
		}else {
			transform.localScale = new Vector3 (size, size, size);
		}
	}
	public void setDir(Vector2 _dir){
		float angle = MyUtility.v2ToAngle (_dir);
		int origin = dir;
		// Angles below 45 or above 315 select the back view, 45–135 the side view, 135–225 the
		// front view, and 225–315 the mirrored side (3).
		if (angle < 45 || angle > 315){
			dir = BACK;
		}else if (angle < 135){
			dir = SIDE;
		}else if (angle < 225){
			dir = FRONT;
		}else {
			dir = 3;
		}
		// Renderers and scale are touched only when the facing actually changes.
		if (dir != origin){
			if (dir == FRONT){
				sprites[BACK].enabled = false;
				sprites[SIDE].enabled = false;
				sprites[FRONT].enabled = true;
				transform.localScale = new Vector3 (size, size, size);
			}else if (dir == BACK){
				sprites[BACK].enabled = true;
				sprites[SIDE].enabled = false;
				sprites[FRONT].enabled = false;
				transform.localScale = new Vector3 (size, size, size);
			}else {
				sprites[BACK].enabled = false;
				sprites[SIDE].enabled = true;
				sprites[FRONT].enabled = false;
				if (dir == SIDE){
					transform.localScale = new Vector3 (size, size, size);
				}else if (dir == 3){
					transform.localScale = new Vector3 (-size, size, size);
				}
			}
		}
	}
	public void setBool(string str, bool b){
		for (int i = 0; i < 3; i ++){
			anims[i].SetBool(str, b);
		}
	}
	public void setTrigger(string str){
		for (int i = 0; i < 3; i ++){
			anims[i].SetTrigger(str);
		}
	}
	public void setSpeed(float speed){
		for (int i = 0; i < 3; i ++){
			anims[i].speed = speed;
		}
	}
	public int getDir(){
		return dir;
	}
	public void repeatTrigger(string str, float rate, int count){
		RepeatTrigger rt = new RepeatTrigger ();
		rt.str = str;
		rt.rate = rate;
		rt.count = count;
		triggerList.Add (rt);
		setTrigger(str);
	}
}
