/*
 * A timed decoy creature that, only on its owning instance, moves toward a safe position every two
 * seconds, marks itself hidden while near a bush trap, and after lifeTime seconds summons a smoke
 * bomb at its position and dies. The time counter doubles as a flag: -1 means the expiry has
 * already run, so the bomb fires once.
 */
using UnityEngine;
using UnityEngine.Networking;
public class ShadowAvatar : Creature
{
    private AISubModule ai;
    [ShowInInspector("存活時間")]
    public float lifeTime;
    private float time;
    public bool isInBush;

    /// <summary>
    /// Standing in a bush overrides base visibility; isInBush is only refreshed on the owning
    /// instance.
    /// </summary>
    public override bool isVisible
    {
        get
        {
            if (this.isInBush)
            {
                return false;
            }
            return base.isVisible;
        }
    }

    protected override void awake()
    {
        base.awake();
        this.ai = base.gameObject.AddComponent<AISubModule>();
        // Equal min and max make the think interval a fixed 2 seconds.
        this.ai.thinkTimeMin = 2f;
        this.ai.thinkTimeMax = 2f;
    }

    protected override void start()
    {
        base.start();
        this.addSub(this.ai);
    }

    protected override void update()
    {
        if (base.isMine)
        {
            if (this.ai.canThink())
            {
                this.think();
            }
            this.updateInBushState();
            if (this.time != -1f)
            {
                this.time += Time.deltaTime;
                if ((this.time >= this.lifeTime) && (this.time != -1f))
                {
                    UseSkillRequest request = new UseSkillRequest();
                    SkillData skillData = this.data.getSkillData("common_smokeBomb", 1);
                    request.skill = skillData;
                    this.myGame.battleModule.sysSummon(this, request, this.pos);
                    // Set to the sentinel before dying so later frames skip the timer.
                    this.time = -1f;
                    this.dead();
                }
            }
        }
        base.update();
    }

    private void updateInBushState()
    {
        // Reset each frame, then set if any bush trap lies within 0.65 of this avatar; the scan
        // stops at the first match.
        this.isInBush = false;
        foreach (Entity entity in this.myGame.world.allEntList)
        {
            Trap trap = entity as Trap;
            if (trap && (trap.isBush && base.distance(this, entity, DisCompare.Less, 0.65f)))
            {
                this.isInBush = true;
                break;
            }
        }
    }

    protected void think()
    {
        this.ai.moveToSafePos(new Rect());
    }

    protected override void onDead()
    {
        base.onDead();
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
