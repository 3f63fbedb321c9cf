/*
 * Defines the battle's entities. An Entity joins MyGame's world list at Start, runs its delayed
 * calls and its update hook each frame, and leaves the list when it is destroyed. Death takes two
 * steps: dead() sets isDead and runs onDead once, and the next Update destroys the object instead
 * of running anything else. AssetsPoint adds hit points, Creature steps toward a target and toward
 * each pulling entity, Player marks this peer's own player, and Minion dies when its lifeTime runs
 * out and can chain into its skill's next skill through BattleModule.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Anything in the battle world. It joins the world at Start; dead() runs onDead once, and its next
/// Update takes it out of the world and destroys it.
/// </summary>
public class Entity : NetworkBehaviour {
	public string kindID;
	public int camp;
	public bool isDead;
	public Entity owner;
	Invoker invoker = new Invoker();

	protected MyGame myGame { get { return MyApp.instance.myGame; } }
	protected GameData data { get { return myGame.data; } }
	protected SoundModule soundMod { get { return MyApp.instance.soundMod; } }

	public Vector2 pos {
		get { return transform.position; }
		// Only x and y are set, and the object's z stays as it was.
		set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
	}

	// Run by this peer: the owner's peer, or the server for what nobody owns.
	public virtual bool isMine { get { return owner ? owner.isMine : isServer; } }

	public virtual bool isVisible { get { return true; } }

	void Awake() {
		awake();
	}

	void Start() {
		// Removal in OnDestroy also runs for an entity that never reached Start; List.Remove then
		// just returns false.
		myGame.world.allEntList.Add(this);
		start();
	}

	void Update() {
		// A dead entity gets no further delayed calls or update hook, and Destroy takes effect at
		// the end of the frame.
		if (isDead) {
			Destroy(gameObject);
			return;
		}
		invoker.update();
		update();
	}

	void OnDestroy() {
		myGame.world.allEntList.Remove(this);
	}

	protected virtual void awake() {
	}

	protected virtual void start() {
	}

	protected virtual void update() {
	}

	protected virtual void onDead() {
	}

	public void dead() {
		// Because of this guard, a second lethal hit or a repeated lifetime check does not run
		// onDead again.
		if (!isDead) {
			isDead = true;
			onDead();
		}
	}

	public void playSound(string name, float volume, float pitch) {
		soundMod.play(new SoundRequest(name) { pos = pos, volume = volume, pitch = pitch });
	}

	public void invoke(Action action, float delay, float repeat = 0) {
		invoker.add(action, delay, repeat);
	}

	public bool distance(Entity a, Entity b, DisCompare compare, float value) {
		// Squared distances are compared, so no root is taken: positions 3 and 4 apart give 25,
		// which is under a value of 6 squared, 36.
		return distanceSqu(a, b) < value * value;
	}

	public float distanceSqu(Entity a, Entity b) {
		return (a.pos - b.pos).sqrMagnitude;
	}
}

public class AssetsPoint : Entity {
	public float hp = 100;
	public float hpMax = 100;

	public void hurt(AttackInfo info) {
		float before = hp;
		// Hp is clamped at zero. With 30 hp and a 50-damage skill, hp becomes 0 and onHurt gets 30
		// and 0 before death is checked.
		hp = MathF.Max(0, hp - info.skill.damage);
		onHurt(info, before, hp);
		if (hp <= 0) {
			dead();
		}
	}

	protected virtual void onHurt(AttackInfo attackInfo, float beforeHp, float afterHp) {
	}
}

public class Creature : AssetsPoint {
	public float moveSpeed = 2;
	public Vector2? moveTarget;
	Dictionary<Entity, float> blackHoles = new Dictionary<Entity, float>();

	public void addSub(AISubModule sub) {
		sub.crt = this;
	}

	public void addBlackHoleForce(Entity src, float force, bool ignoreMax) {
		// There is one force per source, so adding again from the same src replaces its force
		// rather than stacking.
		blackHoles[src] = force;
	}

	public void removeBlackHoleForce(Entity src) {
		blackHoles.Remove(src);
	}

	protected override void update() {
		base.update();
		if (moveTarget != null) {
			// Each frame moves at most moveSpeed times deltaTime, and MoveTowards stops exactly on
			// the target.
			pos = Vector2.MoveTowards(pos, moveTarget.Value, moveSpeed * Time.deltaTime);
		}
		// Each pull is a separate step after the target move, so two holes add their steps in one
		// frame.
		foreach (var hole in blackHoles) {
			pos = Vector2.MoveTowards(pos, hole.Key.pos, hole.Value * Time.deltaTime);
		}
	}
}

public class Player : Creature {
	// This peer's own player.
	public bool isSelf;
	public int bossScore;
	public BuffSub buffSub = new BuffSub();

	/// <summary>
	/// Ownership of a player comes from isSelf alone, not from its owner or from the server.
	/// </summary>
	public override bool isMine { get { return isSelf; } }

	protected override void start() {
		base.start();
		// The camera follows this peer's own player once it enters the battle.
		if (isSelf) Camera.main.GetComponent<CameraFollow>().target = this;
	}

	public void addBossScore(int score) {
		bossScore += score;
	}

	public void removeBuff(string name) {
		buffSub.buffs.Remove(name);
	}
}

public class BuffSub {
	// Buff name to the head-hint name it shows.
	public Dictionary<string, string> buffs = new Dictionary<string, string>();

	public bool checkBuffHintHead(string hintName) {
		return buffs.ContainsValue(hintName);
	}
}

public class Minion : AssetsPoint {
	public SkillData skill;
	public float lifeTime;
	public Vector2 dir;
	public int minionElement;
	public int collideAddScore;
	public AssetsPoint lastAttacker;
	float age;

	protected override void update() {
		base.update();
		age += Time.deltaTime;
		// A lifeTime of zero or less means the minion never expires by age.
		if (lifeTime > 0 && age >= lifeTime) {
			dead();
		}
	}

	public void setup() {
		onSetup();
	}

	protected virtual void onSetup() {
	}

	protected virtual void onDeadExplode() {
	}

	protected void performNextSkill(bool byCollide) {
		// The follow-up skill is looked up at level 0; if next names no skill, spawn receives null
		// and summons nothing.
		myGame.battleModule.performNextSkill(this, data.getSkillData(skill.next, 0), byCollide, false);
	}
}

public class Trap : Entity {
	public bool isBush;
}

public class Bullet : Entity {
	public void destroyByShield() {
		dead();
	}
}

public class AttackArea : Entity {
}
