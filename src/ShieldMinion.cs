/*
 * A shield minion that, on the server, catches attack areas and bullets from other camps as they
 * enter its collider and announces each catch through an RPC. Ordinary shields cancel the
 * projectile; hurt-block shields let it through and instead react when another player hurts them,
 * performing a follow-up skill for the owner. The RPC plays feedback on clients and, where the
 * server also runs it, counts down blockTime and kills the shield at zero. Unique shields replace
 * earlier ones of the same kind and owner, and with the synced followOwner flag set the shield
 * dies with its owner.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;
public class ShieldMinion : Minion
{
    [ShowInInspector("格檔次數")]
    public int blockTime;
    [ShowInInspector("受傷擋格")]
    public bool isHurtBlock;
    public Action onBlockAct;
    [ShowInInspector("死亡時排除的buff")]
    public string removeBuffName;
    [ShowInInspector("唯一存在")]
    public bool isUnique;
    [ShowInInspector("coll")]
    public ColliderListener coll;
    private bool deadByMaster;
    public bool deadByInstead;
    [SyncVar]
    public bool followOwner;
    /// <summary>
    /// RPC id set in the static constructor, written by CallRpc_onBlock and registered to
    /// InvokeRpcRpc_onBlock.
    /// </summary>
    private static int kRpcRpc_onBlock;

    protected override void awake()
    {
        base.awake();
    }

    protected override void start()
    {
        base.start();
        // The collider callback is only wired on the server, so blocking is decided there.
        if (base.isServer && coll)
        {
            coll.type = typeof(Entity);
            coll.onEnter = onEnter;
        }
        if (this.isUnique && base.isServer)
        {
            foreach (Entity entity in this.myGame.world.allEntList)
            {
                if (entity != this)
                {
                    // Only entities whose kindID equals skill.str and that are ShieldMinions with
                    // the same owner are removed; deadByInstead makes their onDead leave the
                    // owner's buff in place.
                    if (this.skill.str != entity.kindID)
                    {
                        continue;
                    }
                    else
                    {
                        ShieldMinion minion = entity as ShieldMinion;
                        if (minion)
                        {
                            if (minion.owner == this.owner)
                            {
                                minion.deadByInstead = true;
                                minion.dead();
                            }
                        }
                    }
                }
            }
        }
    }

    protected override void update()
    {
        base.update();
        if (base.isServer && this.followOwner && !this.isDead)
        {
            AssetsPoint owner = this.owner as AssetsPoint;
            if (owner.isDead)
            {
                // deadByMaster makes onDeadExplode skip performing the next skill.
                this.deadByMaster = true;
                this.dead();
            }
        }
    }

    private void onEnter(object obj)
    {
        AttackArea area = obj as AttackArea;
        if (area && (area.owner.camp != this.owner.camp))
        {
            // Hurt-block shields only count the hit; the attack area keeps going.
            if (!this.isHurtBlock)
            {
                area.isDead = true;
            }
            this.CallRpc_onBlock();
        }
        Bullet bullet = obj as Bullet;
        if (bullet && (bullet.owner.camp != this.owner.camp))
        {
            if (!this.isHurtBlock)
            {
                bullet.destroyByShield();
            }
            this.CallRpc_onBlock();
        }
    }

    [ClientRpc]
    public void Rpc_onBlock()
    {
        if (this.onBlockAct != null)
        {
            this.onBlockAct();
        }
        if ((this.skill != null) && !string.IsNullOrEmpty(this.skill.hurtSound))
        {
            SoundRequest req = new SoundRequest();
            req.name = this.skill.hurtSound;
            req.pos = this.pos;
            req.volume = this.skill.hurtSoundVolume;
            this.soundMod.play(req);
        }
        if (base.isServer)
        {
            // Example: blockTime 3 drops to 2, then 1, then 0 on the third block, which kills the
            // shield.
            this.blockTime--;
            if (this.blockTime <= 0)
            {
                this.dead();
            }
        }
    }

    protected override void onDead()
    {
        if (base.isServer)
        {
            Player owner = this.owner as Player;
            // The buff is only removed for a Player owner with a buff name set, and not when a
            // unique successor replaced this shield.
            if ((owner != null) && (!string.IsNullOrEmpty(this.removeBuffName) && !this.deadByInstead))
            {
                owner.removeBuff(this.removeBuffName);
            }
        }
        if (this.skill.deadExplode) this.onDeadExplode();
        base.onDead();
    }

    protected override void onHurt(AttackInfo attackInfo, float beforeHp, float afterHp)
    {
        base.onHurt(attackInfo, beforeHp, afterHp);
        if (base.isServer && this.isHurtBlock)
        {
            Player player = attackInfo.owner as Player;
            // Damage from the owner or from a non-player neither triggers the follow-up skill nor
            // counts as a block.
            if (player && (player != this.owner))
            {
                SkillData skillData = this.data.getSkillData("common_windShieldMinion_next", 0);
                this.myGame.battleModule.performNextSkill(this.owner, skillData, false, false);
                this.CallRpc_onBlock();
            }
        }
    }

    protected override void onSetup()
    {
        base.onSetup();
        if (this.skill.f0 != 0f)
        {
            // A nonzero f0 overrides the inspector count, truncated toward zero: 2.9 gives 2.
            this.blockTime = (int)this.skill.f0;
        }
    }

    protected override void onDeadExplode()
    {
        base.onDeadExplode();
        // Skipped when the owner's death killed this shield.
        if (!this.deadByMaster)
        {
            this.performNextSkill(false);
        }
    }

    private void UNetVersion()
    {
    }
    
    public bool NetworkfollowOwner
    {
        get
        {
            return this.followOwner;
        }
        [param: In]
        set
        {
            // Dirty bit 1 is the bit OnSerialize and OnDeserialize test for followOwner.
            base.SetSyncVar<bool>(value, ref this.followOwner, 1);
        }
    }

    protected static void InvokeRpcRpc_onBlock(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC Rpc_onBlock called on server.");
        }
        else
        {
            ((ShieldMinion)obj).Rpc_onBlock();
        }
    }

    public void CallRpc_onBlock()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function Rpc_onBlock called on client.");
        }
        else
        {
            // Header shorts come first, then the RPC id and this object's netId, which receivers
            // use to route the call to InvokeRpcRpc_onBlock on the matching object.
            NetworkWriter writer = new NetworkWriter();
            writer.Write((short)0);
            writer.Write((short)2);
            writer.WritePackedUInt32((uint)kRpcRpc_onBlock);
            writer.Write(base.GetComponent<NetworkIdentity>().netId);
            this.SendRPCInternal(writer, 0, "Rpc_onBlock");
        }
    }

    static ShieldMinion()
    {
            kRpcRpc_onBlock = -862145756;
            NetworkBehaviour.RegisterRpcDelegate(typeof(ShieldMinion), kRpcRpc_onBlock, new NetworkBehaviour.CmdDelegate(ShieldMinion.InvokeRpcRpc_onBlock));
            NetworkCRC.RegisterBehaviour("ShieldMinion", 0);
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool flag;
        // A full update writes followOwner unconditionally. Otherwise the dirty mask is written
        // once, followed by followOwner only if bit 1 is set; when nothing is dirty the mask is
        // still written, because OnDeserialize always reads it.
        bool flag2 = base.OnSerialize(writer, forceAll);
        if (forceAll)
        {
            writer.Write(this.followOwner);
            return true;
        }
        flag = false;
        if ((base.syncVarDirtyBits & 1) != 0)
        {
            if (!flag)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                flag = true;
            }
            writer.Write(this.followOwner);
        }
        if (!flag)
        {
            writer.WritePackedUInt32(base.syncVarDirtyBits);
        }
        return (flag || flag2);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
        // Reads in the order OnSerialize writes: a bare bool initially, otherwise the mask, then
        // the bool only when bit 1 is set.
        if (initialState)
        {
            this.followOwner = reader.ReadBoolean();
        }
        else if ((((int)reader.ReadPackedUInt32()) & 1) != 0)
        {
            this.followOwner = reader.ReadBoolean();
        }
    }
}
