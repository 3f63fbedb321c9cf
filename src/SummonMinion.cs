/*
 * A summoned area effect whose two colliders switch on after delayTime. The inner rim, run on the
 * server with radius skill.f0, sends every entering target through onCollide, which hurts those
 * the battle filter accepts. onCollide then either performs the next skill or, with
 * isCancelByCollide, credits boss score by RPC and dies on touching a creature. The outer rim,
 * sized blackHoleSize, adds a pull force to filtered creatures on entry and removes it on exit.
 * Rate damage opens the inner rim for 0.1 seconds every hurtRate, an alarm mask fades over the
 * lifetime, and the owning instance can wander or chase the nearest player.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
public class SummonMinion : Minion
{
    [ShowInInspector("延遲時間")]
    public float delayTime;
    [ShowInInspector("隨機走動")]
    public bool isAutoMove;
    [ShowInInspector("傷害持續時間")]
    public float hurtDurationTime;
    [ShowInInspector("是否是頻率傷害")]
    public bool isRateHurt;
    [ShowInInspector("傷害頻率", "isRateHurt", false, false)]
    public float hurtRate;
    [ShowInInspector("警告範圍的透明度")]
    public float alarmAlpha = 0.5f;
    private float changeRotateTime;
    private float changeRotateRate;
    [ShowInInspector("警告範圍")]
    public AlarmMask alarmMask;
    [ShowInInspector("innerColl")]
    public ColliderListener innerColl;
    [ShowInInspector("outerColl")]
    public ColliderListener outerColl;
    [ShowInInspector("是否碰牆,minion觸發")]
    public bool isTriggerWall = true;
    [ShowInInspector("是否跟蹤非擁有者")]
    public bool followEnemy;
    [ShowInInspector("追蹤範圍")]
    public float followDisLimit;
    [ShowInInspector("碰觸後不觸發nextSkill技能")]
    public bool isCancelByCollide;
    [ShowInInspector("一次性傷害")]
    public bool isOnceHurt;
    public Player followNearTarget;
    /// <summary>
    /// Targets hit since the last pulse; with isOnceHurt, onCollide skips anyone already listed.
    /// </summary>
    private List<AssetsPoint> victimList = new List<AssetsPoint>();
    /// <summary>
    /// Gate for triggerInnerCollide: cleared while a pulse runs and reopened when it closes.
    /// </summary>
    public bool isTriggerColl;
    /// <summary>
    /// Set once a collision has handled the next skill, so onDead does not also explode.
    /// </summary>
    public bool isDoPerformNextSkill;
    protected float blackHoleForce;
    protected float blackHoleSize;
    private static int kRpcRpc_onBossScoreCollide;

    protected override void awake()
    {
        base.awake();
        if (this.outerColl)
        {
            // The outer rim stays off at size 0 until setupRim runs.
            this.outerColl.size = 0f;
            this.outerColl.type = typeof(Creature);
            this.outerColl.onEnter = this.onOuterRimEnter;
            this.outerColl.onExit = this.onOuterRimExit;
            this.outerColl.gameObject.SetActive(false);
        }
        this.invoke(new Action(this.setupRim), this.delayTime);
        if (this.alarmMask != null)
        {
            // Example: lifeTime 4 fades the mask in over 3 seconds in red at alarmAlpha, then out
            // over the last second.
            float lifeTime = this.lifeTime;
            this.alarmMask.fadeIn(lifeTime * 0.75f, new Color(1f, 0f, 0f, this.alarmAlpha));
            this.invoke(delegate
            {
                this.alarmMask.fadeOut(lifeTime * 0.25f);
            }, lifeTime * 0.75f);
        }
        // A positive duration turns the rims off once it has elapsed, and rate damage pulses from
        // then on.
        if (0f < this.hurtDurationTime)
        {
            this.invoke(new Action(this.offRim), this.hurtDurationTime);
        }
    }

    protected override void start()
    {
        base.start();
        // The inner rim is only set up on the server and stays inactive at size 0 until setupRim
        // activates it.
        if (base.isServer && this.innerColl)
        {
            this.innerColl.size = 0f;
            this.innerColl.gameObject.SetActive(false);
            this.innerColl.type = typeof(Entity);
            this.innerColl.onEnter = this.onInnerRimEnter;
        }
        // Rate damage without a duration pulses from the start: one pulse now, then one every
        // hurtRate seconds; a rate under 0.05, such as 0.02, becomes 0.1.
        if ((0f >= this.hurtDurationTime) && this.isRateHurt)
        {
            if (0.05f > this.hurtRate)
            {
                this.hurtRate = 0.1f;
            }
            this.isTriggerColl = true;
            this.triggerInnerCollide();
            this.invoke(new Action(this.triggerInnerCollide), this.hurtRate, this.hurtRate);
        }
    }

    protected virtual void setupRim()
    {
        if (base.isServer)
        {
            if (this.innerColl)
            {
                this.innerColl.gameObject.SetActive(true);
                // When the skill does not explode on death, its next skill runs here, as soon as
                // the rim opens.
                this.innerColl.size = this.skill.f0;
                this.innerColl.restart();
            }
            if ((this.skill != null) && !this.skill.deadExplode)
            {
                this.performNextSkill(false);
            }
        }
        if (this.outerColl)
        {
            // Unlike the inner rim, the outer rim is turned on for every instance, not only the
            // server.
            this.outerColl.gameObject.SetActive(true);
            this.outerColl.size = this.blackHoleSize;
            this.outerColl.restart();
        }
    }

    private void offRim()
    {
        if (this.innerColl)
        {
            // With rate damage the inner rim stays on at size 0 for the pulses.
            this.innerColl.gameObject.SetActive(this.isRateHurt);
            if (this.isRateHurt)
            {
                this.innerColl.size = 0f;
                if (0.05f > this.hurtRate)
                {
                    this.hurtRate = 0.1f;
                }
                // Here pulsing starts after one hurtRate interval, without the immediate pulse
                // used in start.
                this.isTriggerColl = true;
                this.invoke(new Action(this.triggerInnerCollide), this.hurtRate, this.hurtRate);
            }
        }
        if (this.outerColl)
        {
            this.outerColl.gameObject.SetActive(false);
        }
    }

    private void onInnerRimEnter(object obj)
    {
        // Creatures always collide. Wall objects collide only with isTriggerWall set; other
        // objects collide with isTriggerWall set or when they are not Minions, so clearing it
        // ignores both walls and minions.
        if (obj is Creature)
        {
            this.onCollide(obj as Creature);
        }
        else if (obj is AssetsPoint)
        {
            AssetsPoint assetsPoint = obj as AssetsPoint;
            GameObject go = assetsPoint.gameObject;
            if (go != null && go.layer == LayerMask.NameToLayer("Wall"))
            {
                if (this.isTriggerWall)
                {
                    this.onCollide(assetsPoint);
                }
            }
            else if (this.isTriggerWall)
            {
                this.onCollide(assetsPoint);
            }
            else if (!(assetsPoint is Minion))
            {
                this.onCollide(assetsPoint);
            }
        }
    }

    protected override void update()
    {
        base.update();
        if (this.skill != null)
        {
            this.updateBlackHole();
            this.updateAutomove();
        }
    }

    private void updateAutomove()
    {
        if (this.isMine && this.isAutoMove)
        {
            // Each turn rotates dir by a random angle of up to half a turn either way (0.25 gives
            // 90 degrees), then waits 0.4 to 1.8 seconds before the next turn.
            this.changeRotateTime += Time.deltaTime;
            if (this.changeRotateTime >= this.changeRotateRate)
            {
                float z = MyUtility.random(-0.5f, 0.5f) * 360f;
                this.dir = Quaternion.Euler(0f, 0f, z) * this.dir;
                if (this.followEnemy)
                {
                    this.followNearTarget = this.searchNearestPlayer(this.followDisLimit);
                    if (this.followNearTarget != null)
                    {
                        // When a live enemy is within followDisLimit, dir points at it instead,
                        // with up to 45 degrees of jitter (0.125 times 360).
                        z = MyUtility.random(-0.125f, 0.125f) * 360f;
                        this.dir = this.followNearTarget.pos - this.pos;
                        this.dir = Quaternion.Euler(0f, 0f, z) * this.dir;
                    }
                }
                this.changeRotateRate = MyUtility.random(0.4f, 1.8f);
                this.changeRotateTime = 0f;
            }
            // Movement uses the normalized direction, so speed is skill.speed units per second
            // whatever dir's length.
            this.pos += (this.dir.normalized * this.skill.speed) * Time.deltaTime;
        }
    }

    protected Player searchNearestPlayer(float maxValue = 25f)
    {
        Player player = null;
        // Skips empty slots, the owner and dead players. maxValue is squared like the distances and
        // shrinks to the best value so far, so the closest player under the limit wins, or null.
        maxValue *= maxValue;
        foreach (PlayerInfo info in this.myGame.playerInfos)
        {
            Player ent = info.ent;
            if (ent == null)
            {
                continue;
            }
            if (ent == this.owner)
            {
                continue;
            }
            if (ent.isDead)
            {
                continue;
            }
            float disSqu = base.distanceSqu(this, ent);
            if (disSqu < maxValue)
            {
                player = ent;
                maxValue = disSqu;
            }
        }
        return player;
    }

    private void updateBlackHole()
    {
    }

    private void onOuterRimEnter(object obj)
    {
        Creature creature = obj as Creature;
        if ((0f < this.blackHoleForce) && this.myGame.battleModule.filter(this, creature, this.skill))
        {
            // The ignoreMax tag only changes the last argument passed to addBlackHoleForce.
            if (this.skill.hasTag("ignoreMax"))
            {
                creature.addBlackHoleForce(this, this.blackHoleForce, true);
            }
            else
            {
                creature.addBlackHoleForce(this, this.blackHoleForce, false);
            }
        }
    }

    private void onOuterRimExit(object obj)
    {
        Creature creature = obj as Creature;
        if (0f < this.blackHoleForce)
        {
            // On exit this source's force is removed whenever the force is positive, without the
            // filter check used on entry.
            creature.removeBlackHoleForce(this);
        }
    }

    private void updateCollideHurt()
    {
        // Hurts every living creature in the inner rim that passes the filter, and only when
        // blackHoleForce is positive.
        if (0f < this.blackHoleForce)
        {
            foreach (object obj in this.innerColl.list)
            {
                if (obj is Creature)
                {
                    Creature creature = obj as Creature;
                    if (creature != null)
                    {
                        if (creature.isDead)
                        {
                            continue;
                        }
                        if (this.myGame.battleModule.filter(this, creature, this.skill))
                        {
                            AttackInfo attackInfo = new AttackInfo();
                            attackInfo.owner = this.owner;
                            attackInfo.skill = this.skill;
                            attackInfo.attackDir = creature.pos - this.pos;
                            creature.hurt(attackInfo);
                        }
                    }
                }
            }
        }
    }

    private bool victimFilter(AssetsPoint ap)
    {
        // Linear search by reference; true means the target was already hit this pulse.
        for (int i = 0; i < this.victimList.Count; i++)
        {
            if (this.victimList[i] == ap)
            {
                return true;
            }
        }
        return false;
    }

    private void triggerInnerCollide()
    {
        // A pulse sets the inner radius to f0 and clears the victim list, then after 0.1 seconds
        // shrinks it to 0 and reopens the gate. Example: hurtRate 0.5 gives 0.1 seconds of contact
        // every 0.5 seconds.
        if (this.isTriggerColl && this.innerColl)
        {
            this.innerColl.size = this.skill.f0;
            this.isTriggerColl = false;
            this.victimList.Clear();
            this.invoke(delegate
            {
                this.innerColl.size = 0f;
                this.isTriggerColl = true;
            }, 0.1f);
        }
    }

    private void onCollide(AssetsPoint ap)
    {
        // A null target hurts nothing but still reaches the next-skill step below.
        if (ap != null)
        {
            if (this.isOnceHurt && this.victimFilter(ap))
            {
                return;
            }
            // Minions skip the battle filter and are always hurt.
            if ((ap is Minion) || this.myGame.battleModule.filter(this, ap, this.skill))
            {
                AttackInfo ai = new AttackInfo();
                ai.owner = this.owner;
                ai.skill = this.skill;
                ai.attackDir = ap.pos - this.pos;
                ai.hurtElement = this.minionElement;
                ap.hurt(ai);
                this.victimList.Add(ap);
            }
        }
        if (this.isCancelByCollide)
        {
            // Only a creature, while this minion is alive, ends it: clients credit score, and
            // isDoPerformNextSkill keeps onDead from exploding.
            if (ap is Creature && !this.isDead)
            {
                this.isDoPerformNextSkill = true;
                this.CallRpc_onBossScoreCollide(ap.gameObject);
                this.dead();
            }
        }
        else
        {
            // Without cancel, every collision performs the next skill again.
            this.isDoPerformNextSkill = true;
            this.performNextSkill(true);
        }
    }

    [ClientRpc]
    private void Rpc_onBossScoreCollide(GameObject apObj)
    {
        // Runs on clients: the touching object becomes lastAttacker, and if it is a Player it
        // earns 2 percent of the boss's max health (100 for 5000) when collideAddScore is
        // positive.
        this.lastAttacker = apObj.GetComponent<AssetsPoint>();
        if (0 < this.collideAddScore)
        {
            Player lastAttacker = this.lastAttacker as Player;
            if (lastAttacker)
            {
                int score = (int)(this.myGame.ruleModule.boss.hpMax * 0.02f);
                lastAttacker.addBossScore(Mathf.FloorToInt(score));
            }
        }
    }
    protected override void onDead()
    {
        // The explosion, and the next skill with it, is skipped if a collision already handled it.
        if (this.skill.deadExplode && !this.isDoPerformNextSkill)
        {
            this.onDeadExplode();
        }
        base.onDead();
    }

    protected override void onDeadExplode()
    {
        base.onDeadExplode();
        // The explode sound plays only for sound phase 1 with a sound name set; the next skill
        // then runs with false, where onCollide passes true.
        if (!string.IsNullOrEmpty(this.skill.explodeSound) && (this.skill.soundPhase == 1))
        {
            SoundRequest req = new SoundRequest();
            req.name = this.skill.explodeSound;
            req.pos = this.pos;
            req.volume = this.skill.explodeSoundVolume;
            this.soundMod.play(req);
        }
        this.performNextSkill(false);
    }

    private void UNetVersion()
    {
    }

    /// <summary>
    /// Reads the GameObject argument that CallRpc_onBossScoreCollide wrote after the netId.
    /// </summary>
    protected static void InvokeRpcRpc_onBossScoreCollide(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC Rpc_onBossScoreCollide called on server.");
        }
        else
        {
            ((SummonMinion)obj).Rpc_onBossScoreCollide(reader.ReadGameObject());
        }
    }

    public void CallRpc_onBossScoreCollide(GameObject apObj)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function Rpc_onBossScoreCollide called on client.");
        }
        else
        {
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kRpcRpc_onBossScoreCollide);
            writer.Write(base.GetComponent<NetworkIdentity>().netId);
            // The touched object is sent as the RPC argument after the same header used for
            // ShieldMinion's RPC.
            writer.Write(apObj);
            this.SendRPCInternal(writer, 0, "Rpc_onBossScoreCollide");
        }
    }

    static SummonMinion()
    {
            kRpcRpc_onBossScoreCollide = 571424746;
            NetworkBehaviour.RegisterRpcDelegate(typeof(SummonMinion), kRpcRpc_onBossScoreCollide, new NetworkBehaviour.CmdDelegate(SummonMinion.InvokeRpcRpc_onBossScoreCollide));
            NetworkCRC.RegisterBehaviour("SummonMinion", 0);
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool flag = false;
        flag |= base.OnSerialize(writer, forceAll);
        return flag;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
}
