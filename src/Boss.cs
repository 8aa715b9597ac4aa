/*
 * Drives a boss enemy on top of EnemyBehaviour: it registers with the wave manager and the HUD
 * boss bar, runs attacks from a shuffled per-phase list, switches to a second list when
 * StartSecondPhase runs, and only takes damage through its listed hitbox colliders. DoRandomAttack
 * refills and shuffles the order once the index runs past the end, and EndAttack schedules the
 * next attack from the entry at that index before moving the index on. Health changes are mirrored
 * to the HUD boss bar, and death stops coroutines, clears minions and publishes OnEnemyDeath.
 */
using Dorradex.Managers;
using UnityEngine;
using System.Collections.Generic;

public class Boss : EnemyBehaviour
{
    /// <summary>
    /// One entry in a phase's attack list: which attack, and the extra seconds added to the attack
    /// rate before the next attack once this one ends.
    /// </summary>
    [System.Serializable]
    protected struct BossAttack
    {
        public BossAttacks attack;
        public float duration;
    }
    protected enum BossAttacks
    {
        //Harvester
        hRing,
        hArmSmash,
        hSpikeRise,
        hShootingWall,
        hHeavySmash,
        //Boogie
        bCharge,
        bDiscs,
        bSnakes,
        //Kraken
        kSpiralTentacles,
        kIslandDodge,
        kSpinningTentacles,
        kBulletWave,
        //Mobeus
        mQuickSpin,
        mDolphinJumps,
        mBigBullet,
        //Quasar
        qSpinning,
        qComboSlash,
        qRangedHit,
        qPixelWall,
        qBounceBall,
        //Centurion
        cSpin,
        cRings,
        cFastRealloc,
        cSpiral,
        cCircles,
        cBouncingBullets,

    }

    [Header("BOSS")]

    [SerializeField] protected float secondPhasePercentage = 50;
    [SerializeField] protected List<BossAttack> firstPhaseAttacks;
    [SerializeField] protected List<BossAttack> secondPhaseAttacks;
    [SerializeField] protected List<Collider> hitboxes;
    /// <summary>
    /// Current attack order; after DoRandomAttack refills it, it refers to one of the phase lists,
    /// and it starts empty so the first call triggers a refill.
    /// </summary>
    protected List<BossAttack> availableAttacks;

    protected List<ParticleSystem> extraHitPS;
    protected List<ParticleSystem> extraBloodPS;

    protected bool secondPhase;

    /// <summary>
    /// Index into availableAttacks; once it reaches Count, the next DoRandomAttack reshuffles and
    /// restarts at 0.
    /// </summary>
    protected int currAttack;

    protected HudUIController hud;

    protected override void Awake()
    {
        base.Awake();

        hud = RunManager.Instance.GetUIManager().GetHudUI();
        availableAttacks = new List<BossAttack>();
    }

    public override void Init()
    {
        base.Init();

        gameObject.SetActive(true);
        Spawn();

        // Short delay before the first attack after Init.
        attackTimer = 0.5f;
        WorldManager.Instance.GetWaveManager().AddEnemy(this);
    }

    public override void Spawn()
    {
        base.Spawn();

        if (anim != null)
        {
            anim.Play("Appear");
        }
    }

    public override void EndSpawn()
    {
        base.EndSpawn();

        hud.AddBossToBar(this);
        hud.UpdateBossHealthBar();
    }

    protected virtual void StartSecondPhase()
    {
        // Blocks damage and treats the boss as spawning during the phase-change animation.
        isSpawning = true;
        canReceiveDamage = false;

        secondPhase = true;
        attackTimer = 0;

        if (anim != null)
        {
            anim.Play("SecondPhase", -1, 0);
        }

        // Emptying the order makes Count zero, so the next DoRandomAttack sees currAttack >= Count
        // and reloads from secondPhaseAttacks.
        availableAttacks.Clear();

        audioEntity.Play("secondPhase");
    }
    protected virtual void DoRandomAttack()
    {
        isAttacking = true;

        // Refills only when every entry has been used, e.g. with 3 attacks after EndAttack has
        // moved currAttack to 3; the base method does not start the attack at currAttack itself.
        if (currAttack >= availableAttacks.Count)
        {
            availableAttacks = secondPhase ? secondPhaseAttacks : firstPhaseAttacks;
            availableAttacks.Shuffle();
            currAttack = 0;
        }
    }

    public override void EndAttack()
    {
        if (currAttack < availableAttacks.Count)
        {
            // The next delay is the attack rate plus this entry's duration, e.g. rate 1.5 and
            // duration 2 give 3.5 seconds; skipped when the order was emptied, as after
            // StartSecondPhase.
            attackTimer = GetCurrentAttackRate() + availableAttacks[currAttack].duration;
        }
        
        isAttacking = false;

        currAttack++;
    }

    protected override void OnDamageSourceEnemyCollide(OnDamageSourceEnemyCollide eventData)
    {
        DamageSource damageSource = eventData.DamageSource;
        Collider enemyHitbox = eventData.EnemyHitbox;

        bool validHitbox = false;

        // Hits count only on colliders listed in hitboxes; any other collider on the boss is
        // ignored.
        for (int i = 0; i < hitboxes.Count; i++)
        {
            if (enemyHitbox == hitboxes[i])
            {
                validHitbox = true;
                break;
            }
        }

        if (validHitbox && damageSource.GetSource() == Source.Player)
        {
            // A player hit refreshes awareness and, if the boss is not already tracking a target,
            // recomputes its path.
            awareTimer = timeAware;
            if (gameObject.activeInHierarchy && !targetSpotted && !followingTarget)
            {
                ResetPath();
            }

            if (damageSource.GetDamageType() == DamageType.Projectile)
            {
                ProjectileBehaviour proj = (ProjectileBehaviour)damageSource;

                // While the boss is shielded, a player-deflected projectile does no damage and is
                // left alive.
                if (alteredStates.IsShielded && proj.EnemyProjDeflectedByPlayer)
                {
                    return;
                }

                // Projectiles that neither pierce nor bounce between enemies are used up by the
                // hit.
                if (!proj.IsPiercing() && !proj.IsBouncingWithEnemies())
                {
                    proj.Destroy();
                }

            }
            ReceiveDamage(damageSource);
        }
    }

    /// <summary>
    /// Does not call the base kill; it zeroes health, plays the death animation and sound, halts
    /// coroutines so no attack keeps running, clears minions, then announces the death on the event
    /// bus.
    /// </summary>
    public override void KillEnemy(DamageSource ds)
    {
        canReceiveDamage = false;
        basicStats.currentHealth = 0;

        if (anim != null)
        {
            anim.Play("Die", -1, 0);
        }
        audioEntity.Play("death");

        StopAllCoroutines();

        KillAllMinions();

        eventBus.Publish(new OnEnemyDeath(this, ds));
    }

    /// <summary>
    /// Hook for bosses with minions, called from KillEnemy; does nothing here.
    /// </summary>
    public virtual void KillAllMinions()
    {
        //Empty implementation
    }

    public bool IsInSecondPhase()
    {
        return secondPhase;
    }

    protected override void UpdateHud(float damageReceived = 0)
    {
        base.UpdateHud(damageReceived);

        hud.UpdateBossHealthBar();
    }
}
