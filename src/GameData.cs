using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class GameData {
	Dictionary<string, SkillData> skills;

	// Skills from Resources/skills.json by name (one entry serves every level); null for an unknown name.
	public SkillData getSkillData(string name, int level) {
		if (skills == null) {
			skills = JsonMapper.ToObject<Dictionary<string, SkillData>>(Resources.Load<TextAsset>("skills").text);
			foreach (var kv in skills) {
				kv.Value.str = kv.Key;
			}
		}
		SkillData skill;
		skills.TryGetValue(name ?? "", out skill);
		return skill;
	}
}

public class SkillData {
	public string str;
	// The entity class the skill summons, its follow-up skill, and the summon's field values as its prefab holds them.
	public string minion;
	public string next;
	public Dictionary<string, object> props;
	public float damage;
	public float f0;
	public float speed;
	public bool deadExplode;
	public string hurtSound;
	public float hurtSoundVolume = 1;
	public string explodeSound;
	public float explodeSoundVolume = 1;
	public int soundPhase;
	public string[] tags;

	public bool hasTag(string tag) {
		return tags != null && Array.IndexOf(tags, tag) >= 0;
	}
}
