using System;
using System.Reflection;
using UnityEngine;

public class UseSkillRequest {
	public SkillData skill;
	public AssetsPoint target;
	public Vector2 dir;
}

public class AttackInfo {
	public Entity owner;
	public SkillData skill;
	public Vector2 attackDir;
	public int hurtElement;
}

/// <summary>
/// Performs skills: each summons its entity for the caster's owner (or the caster) into the world.
/// </summary>
public class BattleModule {
	public void useSkill(Entity caster, UseSkillRequest request) {
		spawn(caster, request.skill, request.target ? request.target.pos : caster.pos, request.dir);
	}

	public void sysSummon(Entity caster, UseSkillRequest request, Vector2 pos) {
		spawn(caster, request.skill, pos, request.dir);
	}

	// The two flags change nothing here.
	public void performNextSkill(Entity caster, SkillData skill, bool flag1, bool flag2) {
		spawn(caster, skill, caster.pos, Vector2.zero);
	}

	// A living target of another camp than the source's owner.
	public bool filter(Entity src, Entity target, SkillData skill) {
		return target && !target.isDead && target.camp != (src.owner ? src.owner : src).camp;
	}

	void spawn(Entity caster, SkillData skill, Vector2 pos, Vector2 dir) {
		if (skill == null) {
			return;
		}
		Type type = Type.GetType(skill.minion);
		GameObject go = new GameObject(skill.str);
		go.SetActive(false);
		Entity ent = (Entity)go.AddComponent(type);
		// The prefab's parts: a child for each listener or alarm field.
		foreach (FieldInfo f in type.GetFields()) {
			if (f.FieldType == typeof(ColliderListener) || f.FieldType == typeof(AlarmMask)) {
				GameObject child = new GameObject(f.Name);
				child.transform.parent = go.transform;
				f.SetValue(ent, child.AddComponent(f.FieldType));
			}
		}
		if (skill.props != null) {
			foreach (var kv in skill.props) {
				FieldInfo f = type.GetField(kv.Key);
				f.SetValue(ent, Convert.ChangeType(kv.Value, f.FieldType));
			}
		}
		ent.owner = caster.owner ? caster.owner : caster;
		ent.camp = caster.camp;
		ent.kindID = skill.str;
		ent.pos = pos;
		Minion minion = ent as Minion;
		if (minion) {
			minion.skill = skill;
			minion.dir = dir;
		}
		go.SetActive(true);
		if (minion) {
			minion.setup();
		}
	}
}
