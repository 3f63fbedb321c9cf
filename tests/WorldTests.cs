/*
 * Tests the in-game world: camera control, billboards, map icons, sprite depth, animation
 * adapters, head hints, materials, fonts and skill minions. play builds the scene, starts a host
 * when asked, sets NetworkServer.active to match and builds the PlayScene, so every test calls it
 * first. The other helpers read ps. cast sends a skill through the battle module, runs one frame
 * and returns the newest entity of that skill's kind, so the skill must spawn one. put makes a
 * bare entity at a point. Checks advance Engine.RunFrames with fixed deltas and compare positions,
 * hit points, alphas and sounds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityStandardAssets.ImageEffects;
using Xunit;

/// <summary>
/// The p0, p1 and p2 shortcuts index ps.players, so a test using p2 needs play to build at least
/// three players.
/// </summary>
public class WorldTests : GameTest {
	Scene scene;
	PlayScene ps;
	Player p0 { get { return ps.players[0]; } }
	Player p1 { get { return ps.players[1]; } }
	Player p2 { get { return ps.players[2]; } }

	// The booted app in PlayScene (players 0 and 2 in camp 0, 1 and 3 in camp 1), a frame run.
	void play(int players = 3, bool host = true) {
		scene = Scene.build();
		// A zero-delta frame lets the scene start before the host. NetworkServer.active is set
		// either way, so play(host: false) runs with no server.
		Engine.RunFrames(1, 0);
		if (host) {
			scene.net.StartHost();
		}
		NetworkServer.active = host;
		ps = PlayScene.build(players);
		Engine.RunFrames(1, 0);
	}

	List<Entity> of(string kind) {
		// kindID of a spawned skill entity equals the skill name, which is how cast finds what it
		// spawned.
		return ps.game.world.allEntList.FindAll(e => e.kindID == kind);
	}

	T cast<T>(Entity caster, string skill, AssetsPoint target = null) where T : Entity {
		// The skill is used at level 0, aimed right, with an optional target. Last() picks the
		// most recently appended entity of that kind.
		ps.game.battleModule.useSkill(caster, new UseSkillRequest { skill = ps.game.data.getSkillData(skill, 0), target = target, dir = Vector2.right });
		Engine.RunFrames(1, 0);
		return (T)of(skill).Last();
	}

	static T put<T>(Entity owner, float x, float y) where T : Entity {
		// Camp 5 belongs to neither player camp. The shield test shows friend or foe is taken from
		// owner. The entity is placed directly, not through the battle module.
		var e = new GameObject(typeof(T).Name).AddComponent<T>();
		e.owner = owner;
		e.camp = 5;
		e.pos = new Vector2(x, y);
		return e;
	}

	AttackInfo slash(Entity by) {
		// A level 0 ninja_slash credited to by, used to hurt minions and score against them.
		return new AttackInfo { owner = by, skill = ps.game.data.getSkillData("ninja_slash", 0) };
	}

	[Fact]
	public void camControllerAndSaturationFade() {
		play(1);
		var cc = scene.camera.GetComponent<CamController>();
		// Starting values are 72 pixels per unit and orthographic size 5. With scale 0 at
		// 1920x1080, scale is raised to 0.1, pixelsPerUnit becomes 10, and the size becomes 54,
		// which equals 1080 / (2 × 10).
		Assert.Equal(72, cc.pixelsPerUnit);
		Assert.Equal(5f, Camera.main.orthographicSize);
		cc.scale = 0;
		Screen.SetResolution(1920, 1080, false);
		Engine.RunFrames(1, 0.1f);
		Assert.Equal(0.1f, cc.scale);
		Assert.Equal(10, cc.pixelsPerUnit);
		Assert.Equal(54f, Camera.main.orthographicSize);
		// Stealth overlay level 2 gives intensity 0.4. Antialiasing 2 selects FXAA3Console, 1
		// enables SSAA and 0 disables the component.
		cc.setStealthOverlayInt(2);
		Assert.Equal(0.4f, scene.camera.GetComponent<ScreenOverlay>().intensity, 5);
		cc.setGrayscaleEnable(false);
		Assert.False(scene.camera.GetComponent<Grayscale>().enabled);
		var aa = scene.camera.GetComponent<Antialiasing>();
		cc.setAntialiasing(2);
		Assert.Equal(AAMode.FXAA3Console, aa.mode);
		cc.setAntialiasing(1);
		Assert.True(aa.enabled && aa.mode == AAMode.SSAA);
		cc.setAntialiasing(0);
		Assert.False(aa.enabled);
		var curves = scene.camera.GetComponent<ColorCorrectionCurves>();
		// Fading to 0 over 2 s gives saturation 0.5 after 1 s and 0 by 3 s.
		ps.view.toSaturation(0, 2);
		Engine.RunFrames(10, 0.1f);
		Assert.Equal(0.5f, curves.saturation, 3);
		Engine.RunFrames(20, 0.1f);
		Assert.Equal(0f, curves.saturation);
	}

	[Fact]
	public void cameraFollowsSnapsJumpsShakesAndMoves() {
		play(1);
		var cf = scene.camera.GetComponent<CameraFollow>();
		var cam = scene.camera.transform;
		p0.pos = new Vector2(2, 0);
		Engine.RunFrames(1, 0.1f);
		// Camera positions land on multiples of 1/72, matching 72 pixels per unit, plus the same
		// small offset. One 0.1 s frame covers about half the way to x 2, and four more reach
		// 142/72.
		Assert.Equal(new Vector2(1.0008125f, 0.0008125f), (Vector2)cam.position);
		Engine.RunFrames(4, 0.1f);
		Assert.Equal(142 / 72f + 0.0008125f, cam.position.x, 5);
		p0.pos = new Vector2(1.234f, -2);
		// jumpToTarget snaps with no easing: 1.234 × 72 ≈ 88.85 rounds to 89/72.
		cf.jumpToTarget();
		Assert.Equal(new Vector2(89 / 72f + 0.0008125f, -2 + 0.0008125f), (Vector2)cam.position);
		cf.jumpToPos(new Vector2(5, 5));
		Assert.Equal(new Vector2(5.0008125f, 5.0008125f), (Vector2)cam.position);
		// The shake moves the camera more than 0.05 from the player, and 4 s later it has settled
		// within 0.02.
		cf.shake(1, 5, 0.1f);
		Engine.RunFrames(2, 0.1f);
		Assert.True(((Vector2)cam.position - p0.pos).magnitude > 0.05f);
		Engine.RunFrames(40, 0.1f);
		Assert.True(((Vector2)cam.position - p0.pos).magnitude < 0.02f);
		// moveTo takes over from following: after 1 s toward (9, 9) the camera is at 51/72 on both
		// axes while the player sits at x 2. After stopMove, one frame brings x to 97/72.
		cf.moveTo(Vector2.zero, new Vector2(9, 9), 1);
		p0.pos = new Vector2(2, 0);
		Engine.RunFrames(10, 0.1f);
		Assert.Equal(new Vector2(51 / 72f + 0.0008125f, 51 / 72f + 0.0008125f), (Vector2)cam.position);
		cf.stopMove();
		Engine.RunFrames(1, 0.1f);
		Assert.Equal(97 / 72f + 0.0008125f, cam.position.x, 5);
		// With no target, jumpToTarget logs a warning instead of moving.
		cf.target = null;
		cf.jumpToTarget();
		Assert.Contains("Warning: camera follow 's target is null", scene.log);
	}

	[Fact]
	public void billboardFollowerMapIconAndSpriteDepth() {
		play(1);
		// The billboard copies the camera's rotation. The follower takes the target's x and z but
		// keeps its own y of 7.
		scene.camera.transform.rotation = Quaternion.Euler(30, 20, 0);
		var bb = new GameObject("bb").AddComponent<Billboard>();
		var follower = new GameObject("f").AddComponent<Follower>();
		follower.transform.position = new Vector3(0, 7, 0);
		follower.target = p0.gameObject;
		p0.transform.position = new Vector3(3, 4, 5);
		var icon = p0.gameObject.AddComponent<MapIcon>();
		var quad = scene.mapIconLayer.transform.GetChild(0).gameObject;
		// The icon's quad sits in the map icon layer at y -10 under its owner, scaled to 20 for
		// setSize(2), with alpha 0.3 and the name mapIcon_ plus setName's text.
		icon.setSize(2);
		icon.setColor(Color.red);
		icon.setName("p0");
		var mapCam = GameObject.Find("MapIconCamera");
		var depth = new GameObject("depth").AddComponent<SpriteDepthController>();
		var sprites = new[] { 0, 1 }.Select(i => new GameObject("s" + i).AddComponent<SpriteRenderer>()).ToArray();
		foreach (var sr in sprites) {
			sr.transform.parent = depth.transform;
		}
		// Sorting order follows the controller's position: at (3.7, 2.35) every child reads -26,
		// and at the origin it reads 0.
		depth.transform.position = new Vector3(3.7f, 2.35f, 0);
		Engine.RunFrames(1, 0.1f);
		var rot = scene.camera.transform.rotation;
		Assert.True((bb.transform.rotation * Vector3.forward - rot * Vector3.forward).magnitude < 1e-4f);
		Assert.True((bb.transform.rotation * Vector3.up - rot * Vector3.up).magnitude < 1e-4f);
		Assert.Equal(new Vector3(3, 7, 5), follower.transform.position);
		Assert.Equal(new Vector3(3, -10, 5), quad.transform.position);
		Assert.Equal(new Vector3(20, 20, 20), quad.transform.localScale);
		Assert.Equal(0.3f, quad.GetComponent<SpriteRenderer>().color.a);
		Assert.Equal("mapIcon_p0", quad.name);
		icon.setVisible(false);
		Assert.False(quad.activeSelf);
		Assert.Equal(36f, mapCam.GetComponent<Camera>().orthographicSize);
		Assert.Equal(-26, sprites[1].sortingOrder);
		var late = new GameObject("late").AddComponent<SpriteRenderer>();
		late.transform.parent = depth.transform;
		// refresh picks up a child added later. After one original is destroyed and refresh runs
		// again, the private srArr holds the late child and the remaining original, 2 in all.
		depth.refresh();
		Engine.RunFrames(2, 0.1f);
		Assert.Equal(-26, late.sortingOrder);
		Object.Destroy(sprites[0].gameObject);
		depth.refresh();
		depth.transform.position = Vector3.zero;
		Engine.RunFrames(2, 0.1f);
		Assert.Equal(0, sprites[1].sortingOrder);
		var srArr = typeof(SpriteDepthController).GetField("srArr", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		Assert.Equal(2, ((SpriteRenderer[])srArr.GetValue(depth)).Length);
		// Destroying the owner removes its quad. With the layer itself gone, a new MapIcon logs
		// the expected error.
		Object.Destroy(p0.gameObject);
		Assert.True(quad == null);
		Assert.Equal(0, scene.mapIconLayer.transform.childCount);
		Object.Destroy(scene.mapIconLayer);
		new GameObject("other").AddComponent<MapIcon>();
		Assert.Contains("Error: 找不到MapIconLayer", scene.log);
	}

	[Fact]
	public void animAdaptersTurnTimeAndRepeat() {
		play(1);
		var go = new GameObject("char");
		// The object stays inactive while its fields are set, so on activation the adapter sees
		// front, side and back. It removes the root Animator and keeps one animator per
		// controller.
		go.SetActive(false);
		go.AddComponent<SpriteRenderer>();
		go.AddComponent<Animator>();
		var ca = go.AddComponent<CharacterAnimAdapter>();
		var ctrl = new[] { new RuntimeAnimatorController(), new RuntimeAnimatorController(), new RuntimeAnimatorController() };
		ca.front = ctrl[0];
		ca.side = ctrl[1];
		ca.back = ctrl[2];
		go.SetActive(true);
		Assert.Null(go.GetComponent<Animator>());
		Assert.Equal(ctrl, ca.anims.Select(a => a.runtimeAnimatorController));
		// Up maps to 2, right to 1, down to 0 and left to 3. Left, set last, shows the side sprite
		// mirrored, so setSize(2) gives x scale -2.
		int[] dirs = new[] { Vector2.up, Vector2.right, Vector2.down, Vector2.left }.Select(d => { ca.setDir(d); return ca.getDir(); }).ToArray();
		Assert.Equal(new[] { 2, 1, 0, 3 }, dirs);
		Assert.True(ca.sprites[1].enabled && !ca.sprites[0].enabled);
		ca.setSize(2);
		Assert.Equal(new Vector3(-2, 2, 2), go.transform.localScale);
		var timer = go.AddComponent<ActTimer>();
		// Speeds are sampled before each of four 0.25 s frames and once after, while the timer
		// steps through phases of 0.5, 0 and 0.25 s. The expected sequence ends at speed 1.
		timer.timeArr = new[] { 0.5f, 0f, 0.25f };
		ca.setActTimer(timer);
		ca.setActTime(null);
		var speeds = new List<float>();
		timer.play();
		for (int i = 0; i < 4; i++) {
			speeds.Add(ca.anims[0].speed);
			Engine.RunFrames(1, 0.25f);
		}
		speeds.Add(ca.anims[0].speed);
		Assert.Equal(new[] { 0.333, 0.333, 16.667, 0.667, 1 }, speeds.Select(s => System.Math.Round(s, 3)));
		ca.setActTime(null, 3, true);
		timer.play();
		Assert.Equal(1, ca.anims[2].speed);
		// At most three t_hit triggers fire, even over eight 0.25 s frames. They land on anims[1],
		// the side animator left showing.
		ca.repeatTrigger("t_hit", 0.25f, 3);
		Engine.RunFrames(8, 0.25f);
		Assert.Equal(3, ca.anims[1].triggers.Count(t => t == "t_hit"));

		var child = new GameObject("anim");
		// Under p0, the adapters find p0 as their character. The child's x scale flips to -1 when
		// p0 moves left and back to 1 when it moves right. attack() runs doAttackAct once.
		child.transform.parent = p0.transform;
		child.AddComponent<Animator>();
		var common = child.AddComponent<CommonAnimAdapter>();
		var test = child.AddComponent<TestAnimAdapter>();
		int attacks = 0;
		common.doAttackAct = () => attacks++;
		Engine.RunFrames(1, 0.1f);
		Assert.Same(p0, test.crt);
		p0.pos = new Vector2(-1, 0);
		Engine.RunFrames(1, 0.1f);
		Assert.Equal(-1, child.transform.localScale.x);
		p0.pos = new Vector2(1, 0);
		Engine.RunFrames(1, 0.1f);
		Assert.Equal(1, child.transform.localScale.x);
		common.attack();
		Assert.Equal(1, attacks);
	}

	[Fact]
	public void headHintsAlphaMaterialsAndFonts() {
		play(2);
		var root = new GameObject("hints");
		root.SetActive(false);
		var hints = root.AddComponent<HeadHintControl>();
		// Effects are parented under the inactive root, so HeadHintControl finds them when the
		// root activates.
		GameObject fx(string name) {
			var g = new GameObject(name);
			g.transform.parent = root.transform;
			return g;
		}
		var slow = fx("slow").AddComponent<SpriteRenderer>();
		var stealth = fx("stealth").AddComponent<ElfColorCtrl>();
		stealth.alpha = 0.4f;
		var sparks = fx("sparks").AddComponent<ParticleSystem>();
		sparks.gameObject.AddComponent<ElfParticleAlphaCtrl>();
		sparks.SetParticles(new[] { new ParticleSystem.Particle { startColor = Color.white }, new ParticleSystem.Particle { startColor = new Color(1, 1, 1, 0.3f) } }, 2);
		hints.hintEffect = new[] {
			new HeadHint { effect = slow.gameObject, headHintName = "slow", level = 2 },
			new HeadHint { effect = stealth.gameObject, headHintName = "stealth", level = 1, isOnlySelfVisable = true } };
		root.SetActive(true);
		foreach (var p in ps.players) {
			p.buffSub.buffs["ice"] = "slow";
			p.buffSub.buffs["cloak"] = "stealth";
		}
		// Another player shows neither hint. For p0 stealth shows instead of slow, and slow
		// returns once the cloak buff is removed: one head hint at a time.
		hints.checkHeadHint(p1);
		Assert.False(slow.gameObject.activeSelf || stealth.gameObject.activeSelf);
		hints.checkHeadHint(p0);
		Assert.True(!slow.gameObject.activeSelf && stealth.gameObject.activeSelf);
		// setAlpha 0.5 takes the plain sprite to 0.5 and the ElfColorCtrl sprite, which has alpha
		// 0.4, to 0.2. A white particle drops to 0.5, while one at 0.3 keeps 0.3.
		hints.setAlpha(0.5f);
		Engine.RunFrames(1, 0.1f);
		Assert.Equal(0.5f, slow.color.a);
		Assert.Equal(0.2f, stealth.GetComponent<SpriteRenderer>().color.a, 5);
		var parts = new ParticleSystem.Particle[2];
		sparks.GetParticles(parts);
		Assert.Equal(new[] { 0.5f, 0.3f }, parts.Select(x => x.startColor.a));
		p0.removeBuff("cloak");
		hints.checkHeadHint(p0);
		Assert.True(slow.gameObject.activeSelf && !stealth.gameObject.activeSelf);

		var mgo = new GameObject("mat");
		mgo.SetActive(false);
		var sr = mgo.AddComponent<SpriteRenderer>();
		var tex = new Texture();
		var tex2 = new Texture();
		sr.sharedMaterial = new Material(new Shader("sprite", "_Color")) { color = new Color(0, 1, 0) };
		sr.sharedMaterial.mainTexture = tex;
		var mm = mgo.AddComponent<MaterialMgr>();
		var flash = new Shader("flash");
		mm.arr = new[] { new MaterialInfo { name = "flash", shader = flash, tex = tex2, color = Color.red } };
		mgo.SetActive(true);
		// switchTo edits the per-renderer material m. An unknown name restores the shared
		// material's shader, texture and color.
		var m = sr.material;
		MaterialMgr.switchTo(new[] { mm }, "flash");
		Assert.True(m.shader == flash && m.mainTexture == tex2 && m.color.Equals(Color.red));
		mm.switchTo("unknown");
		Assert.True(m.shader == sr.sharedMaterial.shader && m.mainTexture == tex && m.color.Equals(new Color(0, 1, 0)));

		var font = new GameObject("font").AddComponent<FontLang>();
		var en = new GameObject("en").AddComponent<UIFont>();
		font.fonts = new[] { en };
		// After setLang(0) and then setLang(1), the UIFont on this object has fonts[0] as its
		// replacement.
		font.setLang(0);
		font.setLang(1);
		Assert.Same(en, font.GetComponent<UIFont>().replacement);
	}

	[Fact]
	public void servantScalesScoresAndCastsAtDeathOnServer() {
		play(4);
		// A boss servant in a four-player game starts at 135 hp. One slash gives its attacker 7
		// boss score and plays the wall-hit sound.
		var servant = cast<ServantMinion>(ps.boss, "blueDragon_servant");
		Assert.Equal(135f, servant.hp);
		servant.hurt(slash(p1));
		Assert.Equal(7, p1.bossScore);
		Assert.Contains("char_hurt_hitWall", scene.sounds);
		// Of the two servants, only the one with isRunDeadEvent left on casts
		// blueDragon_defendKill at the boss's position. With the server inactive, a dying servant
		// casts nothing more.
		cast<ServantMinion>(ps.boss, "blueDragon_servant").isRunDeadEvent = false;
		foreach (var s in of("blueDragon_servant")) {
			s.dead();
		}
		Engine.RunFrames(1, 0);
		var kill = Assert.Single(of("blueDragon_defendKill"));
		Assert.Same(ps.boss, kill.owner);
		Assert.Equal(ps.boss.pos, kill.pos);
		NetworkServer.active = false;
		cast<ServantMinion>(ps.boss, "blueDragon_servant").dead();
		Engine.RunFrames(1, 0);
		Assert.Single(of("blueDragon_defendKill"));
	}

	[Fact]
	public void shieldBlocksEnemiesReplacesAndSyncs() {
		play(4);
		p0.buffSub.buffs["guard"] = "shield";
		var shield = cast<ShieldMinion>(p0, "guard_shield");
		// blockTime 2: the foe's area uses the first block and player 3's bullet the second. The
		// shield then dies, clears the guard buff and leaves one shieldBurst. The ally's area is
		// never blocked.
		Assert.Equal(2, shield.blockTime);
		int blocks = 0;
		shield.onBlockAct = () => blocks++;
		var ally = put<AttackArea>(p2, 0, 0);
		var foe = put<AttackArea>(p1, 0, 0);
		Engine.RunFrames(1, 0.1f);
		Assert.True(foe.isDead && !ally.isDead);
		Assert.Equal(1, blocks);
		Assert.Equal("shield_block", scene.sounds.Last());
		put<Bullet>(ps.players[3], 0.5f, 0);
		Engine.RunFrames(2, 0.1f);
		Assert.True(shield == null && ally != null && foe == null);
		Assert.Empty(p0.buffSub.buffs);
		Assert.Single(of("guard_shieldBurst"));

		p0.buffSub.buffs["guard"] = "shield";
		// A second holy shield replaces the first, marked deadByInstead, and only one guard buff
		// remains.
		var first = cast<ShieldMinion>(p0, "guard_holyShield");
		cast<ShieldMinion>(p0, "guard_holyShield");
		Assert.True(first.isDead && first.deadByInstead);
		Assert.Single(p0.buffSub.buffs);

		// When its owner dies the shield is removed, and the shieldBurst count stays at one.
		var guarded = cast<ShieldMinion>(p2, "guard_shield");
		p2.dead();
		Engine.RunFrames(2, 0.1f);
		Assert.True(guarded == null);
		Assert.Single(of("guard_shieldBurst"));

		// The wind shield does not stop the area at x 3. Hurt once, it drops to blockTime 1 and
		// spawns common_windShieldMinion_next.
		var wind = cast<ShieldMinion>(p1, "guard_windShield");
		var hit = put<AttackArea>(p0, 3, 0);
		Engine.RunFrames(1, 0.1f);
		Assert.False(hit.isDead);
		wind.hurt(slash(p0));
		Engine.RunFrames(1, 0);
		Assert.Equal(1, wind.blockTime);
		Assert.Single(of("common_windShieldMinion_next"));

		var copy = new GameObject("copy");
		copy.SetActive(false);
		var remote = copy.AddComponent<ShieldMinion>();
		// The network setter sets dirty bit 1. The incremental serialize carries followOwner to
		// the inactive copy, and the full-state form with true carries it again over the copy's
		// false.
		wind.NetworkfollowOwner = true;
		Assert.Equal(1u, wind.syncVarDirtyBits);
		var writer = new NetworkWriter();
		Assert.True(wind.OnSerialize(writer, false));
		remote.OnDeserialize(new NetworkReader(writer), false);
		Assert.True(remote.followOwner);
		remote.followOwner = false;
		writer = new NetworkWriter();
		wind.OnSerialize(writer, true);
		remote.OnDeserialize(new NetworkReader(writer), true);
		Assert.True(remote.followOwner);
	}

	[Fact]
	public void meteorAlarmsThenOpensItsRimOnEnemies() {
		play();
		// Enemy p1 stands 0.5 to the right, ally p2 0.5 to the left and a wall 0.5 above. After
		// two 0.25 s frames the inner collider opens at size 1 and the blast appears. Only p1 and
		// the wall lose 10 hp.
		p1.pos = new Vector2(0.5f, 0);
		p2.pos = new Vector2(-0.5f, 0);
		var wall = put<AssetsPoint>(null, 0, 0.5f);
		wall.gameObject.layer = LayerMask.NameToLayer("Wall");
		Engine.RunFrames(1, 0);
		var meteor = cast<SummonMinion>(p0, "mage_meteor");
		var alarm = meteor.alarmMask.GetComponent<SpriteRenderer>();
		Engine.RunFrames(1, 0.25f);
		Assert.False(meteor.innerColl.gameObject.activeSelf);
		Assert.Null(GameObject.Find("mage_meteorBlast"));
		Engine.RunFrames(1, 0.25f);
		Assert.True(meteor.innerColl.gameObject.activeSelf && meteor.innerColl.size == 1);
		Assert.NotNull(GameObject.Find("mage_meteorBlast"));
		Engine.RunFrames(4, 0.25f);
		Assert.Equal(new[] { 100f, 90f, 100f, 90f }, new AssetsPoint[] { p0, p1, p2, wall }.Select(a => a.hp));
		// The alarm alpha then peaks at the fifth sample and falls below 0.01 by the ninth. Two
		// frames later the meteor is gone.
		Assert.Equal(0.25f, alarm.color.a, 2);
		var alphas = new List<float>();
		for (int i = 0; i < 9; i++) {
			Engine.RunFrames(1, 0.25f);
			alphas.Add(alarm.color.a);
		}
		Assert.True(alphas.Max() == alphas[4] && alphas[8] < 0.01f);
		Engine.RunFrames(2, 0.25f);
		Assert.True(meteor == null);
	}

	[Fact]
	public void bombEndsOnContactWithScoreOrExplodesAtDeath() {
		play();
		var bomb = ps.game.data.getSkillData("blueDragon_bomb", 0);
		p2.pos = p1.pos;
		// The targeted bomb hits p1 on contact for 20 damage and 20 boss score, with no blast or
		// explosion sound. The bomb summoned at (20, 20) lasts until its time runs out, then
		// leaves one blast there and one bomb_explode sound.
		cast<SummonMinion>(ps.boss, "blueDragon_bomb", p1);
		ps.game.battleModule.sysSummon(ps.boss, new UseSkillRequest { skill = bomb }, new Vector2(20, 20));
		var wisp = cast<SummonMinion>(p0, "blueDragon_wisp");
		Assert.True(Vector2.Dot(wisp.dir.normalized, Vector2.right) > 0.7f);
		Engine.RunFrames(10, 0.1f);
		Assert.Equal(20, p1.bossScore);
		Assert.Equal(80, p1.hp);
		Assert.Single(of("blueDragon_bomb"));
		Assert.True((wisp.pos - p1.pos).magnitude < 2.2f);
		Assert.Null(GameObject.Find("mage_meteorBlast"));
		Assert.DoesNotContain("bomb_explode", scene.sounds);
		Engine.RunFrames(42, 0.1f);
		Assert.Empty(of("blueDragon_bomb"));
		Assert.Equal(new Vector2(20, 20), Assert.Single(of("mage_meteorBlast")).pos);
		Assert.Single(scene.sounds, "bomb_explode");
	}

	[Fact]
	public void stormPulsesOncePerPulseAndSparesWalls() {
		play();
		// Enemy p1 and the rock take 5 on the first pulse, and the wall takes nothing. The next
		// hit comes 16 frames of 1/32 s later. Stepping out and back in between does not add a
		// hit.
		p1.pos = new Vector2(0.5f, 0);
		var wall = put<AssetsPoint>(null, 0, 0.5f);
		wall.gameObject.layer = LayerMask.NameToLayer("Wall");
		var rock = put<AssetsPoint>(null, -0.5f, 0);
		Engine.RunFrames(1, 0);
		var storm = cast<SummonMinion>(p0, "mage_storm");
		Engine.RunFrames(1, 1 / 32f);
		Assert.Equal(0f, storm.alarmMask.GetComponent<SpriteRenderer>().color.a);
		Assert.Equal(new[] { 95f, 100f, 95f }, new AssetsPoint[] { p1, wall, rock }.Select(a => a.hp));
		Engine.RunFrames(15, 1 / 32f);
		Assert.Equal(90f, p1.hp);
		p1.pos = new Vector2(5, 0);
		Engine.RunFrames(1, 1 / 32f);
		p1.pos = new Vector2(0.5f, 0);
		Engine.RunFrames(1, 1 / 32f);
		Assert.Equal(90f, p1.hp);
		Engine.RunFrames(16, 1 / 32f);
		Assert.Equal(85f, p1.hp);
		Assert.Equal(0.1f, cast<SummonMinion>(p0, "mage_drizzle").hurtRate);
		// After hurtDurationTime is raised to 1.0, a storm cast next to p1 takes it from 85 to 75
		// over 48 frames of 1/32 s.
		ps.game.data.getSkillData("mage_storm", 0).props["hurtDurationTime"] = 1.0;
		p2.pos = new Vector2(10, 0);
		p1.pos = new Vector2(10.5f, 0);
		cast<SummonMinion>(p2, "mage_storm");
		Engine.RunFrames(48, 1 / 32f);
		Assert.Equal(75f, p1.hp);
	}

	[Fact]
	public void shadowFleesHidesInBushesAndLeavesSmoke() {
		// Runs with no server. Samples after each 0.5 s frame read -1, -2, -3 and -2, with p1
		// moved to x -5 after the first sample.
		play(host: false);
		p1.pos = new Vector2(1, 0);
		p2.pos = new Vector2(-0.5f, 0);
		var shadow = cast<ShadowAvatar>(p0, "ninja_shadow");
		var foreign = cast<ShadowAvatar>(p1, "ninja_shadow");
		var xs = new List<float>();
		for (int i = 0; i < 4; i++) {
			Engine.RunFrames(1, 0.5f);
			xs.Add(shadow.pos.x);
			p1.pos = new Vector2(-5, 0);
		}
		Assert.Equal(new[] { -1f, -2f, -3f, -2f }, xs);
		// A bush 0.6 from the shadow hides it, and at 0.7 it shows again. A few frames later the
		// shadow is gone and leaves one smoke bomb where it last stood. The shadow cast by p1
		// stays at (1, 0).
		var bush = put<Trap>(null, shadow.pos.x + 0.6f, 0);
		bush.isBush = true;
		Engine.RunFrames(1, 0);
		Assert.False(shadow.isVisible);
		bush.pos = new Vector2(shadow.pos.x + 0.7f, 0);
		Engine.RunFrames(1, 0);
		Assert.True(shadow.isVisible);
		Engine.RunFrames(1, 0.5f);
		var at = shadow.pos;
		Engine.RunFrames(3, 0.5f);
		Assert.True(shadow == null);
		Assert.Equal(at, Assert.Single(of("common_smokeBomb")).pos);
		Assert.Equal(new Vector2(1, 0), foreign.pos);
	}
}
