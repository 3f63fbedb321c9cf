/*
 * A minion whose health grows with the player count, which pays boss score to players for the
 * damage it takes and, when it dies with isRunDeadEvent set, has the server cast a skill at its
 * owner.
 */
using UnityEngine;
using UnityEngine.Networking;
public class ServantMinion : Minion
{
    public bool isRunDeadEvent;

    protected override void start()
    {
        base.start();
        // Each player beyond the first adds 35 to a base of 30: with 4 players, 30 + 35 * 3 = 135.
        this.hpMax = 30 + 35 * (this.myGame.playerInfos.Length - 1);
        this.hp = this.hpMax;
        // onDead checks this flag, so clearing it before death skips the death skill.
        this.isRunDeadEvent = true;
    }

    protected override void onDead()
    {
        if (this.isRunDeadEvent)
        {
            this.doAttack();
        }
        base.onDead();
    }

    protected override void onHurt(AttackInfo attackInfo, float beforeHp, float afterHp)
    {
        Player player = attackInfo.owner as Player;
        if (player)
        {
            float hpLost = beforeHp - afterHp;
            // Healing would give a negative loss, so it is clamped to 0 and the rest floored: a
            // loss of 12.7 adds 12.
            if (hpLost < 0f)
            {
                hpLost = 0f;
            }
            player.addBossScore(Mathf.FloorToInt(hpLost));
        }
        this.playSound("char_hurt_hitWall", 1f, 1f);
        base.onHurt(attackInfo, beforeHp, afterHp);
    }

    private void doAttack()
    {
        if (this.owner && base.isServer)
        {
            SkillData skillData = this.data.getSkillData("blueDragon_defendKill", 0);
            UseSkillRequest request = new UseSkillRequest();
            request.skill = skillData;
            request.target = this.owner as AssetsPoint;
            request.dir = Vector2.up;
            this.myGame.battleModule.useSkill(this, request);
        }
    }

    private void UNetVersion()
    {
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
