using System;
using System.Collections.Generic;
using UnityEngine;

// A creature's AI: it may think once per think time and picks where to move.
public class AISubModule : MonoBehaviour {
	public float thinkTimeMin;
	public float thinkTimeMax;
	public Creature crt;
	float wait;

	public bool canThink() {
		wait -= Time.deltaTime;
		if (wait > 0) {
			return false;
		}
		wait = UnityEngine.Random.Range(thinkTimeMin, thinkTimeMax);
		return true;
	}

	// Moves away from the nearest enemy player, kept inside rect when it has a size.
	public void moveToSafePos(Rect rect) {
		Player near = null;
		foreach (PlayerInfo info in MyApp.instance.myGame.playerInfos) {
			Player p = info.ent;
			if (p && !p.isDead && p.camp != crt.camp && (!near || crt.distanceSqu(crt, p) < crt.distanceSqu(crt, near))) {
				near = p;
			}
		}
		if (near) {
			Vector2 target = crt.pos + (crt.pos - near.pos).normalized * 3;
			if (rect.width > 0) {
				target = new Vector2(Math.Clamp(target.x, rect.x, rect.x + rect.width), Math.Clamp(target.y, rect.y, rect.y + rect.height));
			}
			crt.moveTarget = target;
		}
	}
}

// While active, tracks the world's entities of type within size of it (its own entity aside).
public class ColliderListener : MonoBehaviour {
	public Type type = typeof(Entity);
	public float size = 1;
	public Action<object> onEnter;
	public Action<object> onExit;
	public List<Entity> list = new List<Entity>();
	Entity self;

	void Awake() {
		self = GetComponentInParent<Entity>();
	}

	// Everything inside enters again.
	public void restart() {
		list.Clear();
	}

	void Update() {
		list.RemoveAll(e => {
			bool left = !e || !inside(e);
			if (left && onExit != null) {
				onExit(e);
			}
			return left;
		});
		foreach (Entity e in MyApp.instance.myGame.world.allEntList) {
			if (e != self && !list.Contains(e) && inside(e)) {
				list.Add(e);
				if (onEnter != null) {
					onEnter(e);
				}
			}
		}
	}

	bool inside(Entity e) {
		return type.IsInstanceOfType(e) && (e.pos - (Vector2)transform.position).magnitude < size;
	}
}

// Fades its sprite's alpha in to a color and out again.
[RequireComponent(typeof(SpriteRenderer))]
public class AlarmMask : MonoBehaviour {
	float target;
	float rate;

	public void fadeIn(float time, Color color) {
		target = color.a;
		color.a = 0;
		GetComponent<SpriteRenderer>().color = color;
		setRate(time);
	}

	public void fadeOut(float time) {
		target = 0;
		setRate(time);
	}

	// A fade over 0 s sets the alpha at once.
	void setRate(float time) {
		SpriteRenderer sr = GetComponent<SpriteRenderer>();
		if (time > 0) {
			rate = MathF.Abs(target - sr.color.a) / time;
		} else {
			Color c = sr.color;
			c.a = target;
			sr.color = c;
			rate = 0;
		}
	}

	void Update() {
		SpriteRenderer sr = GetComponent<SpriteRenderer>();
		Color c = sr.color;
		c.a = c.a < target ? MathF.Min(c.a + rate * Time.deltaTime, target) : MathF.Max(c.a - rate * Time.deltaTime, target);
		sr.color = c;
	}
}

// An act in three timed phases: play() raises onPlay, then phases 0, 1 and 2 as timeArr's times run out.
public class ActTimer : MonoBehaviour {
	public float[] timeArr = new float[3];
	public event Action<int> onActPhase;
	public Action onPlay;
	int phase = 3;
	float time;

	public void play() {
		phase = 0;
		time = 0;
		onPlay();
	}

	void Update() {
		time += Time.deltaTime;
		if (phase < 3 && time >= timeArr[phase]) {
			time -= timeArr[phase];
			onActPhase(phase++);
		}
	}
}
