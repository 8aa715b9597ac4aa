/*
 * Runs timed status effects on one enemy: root, stun, electrify, purify, knockback and a shield
 * that turns projectiles back. Each effect has its own coroutine, which sets a public flag, waits
 * out the duration and then undoes its changes. Effects arrive as collision events from the event
 * manager or through direct Apply calls. Reapplying a running effect stops its coroutine and
 * starts a new one, so the duration restarts instead of stacking. FixedUpdate turns the knockback
 * and purify flags into movement and damage on each step, and EnemyBehaviour reads IsStunned and
 * IsShielded to gate its own logic.
 */
using Dorradex.Managers;
using System.Collections;
using UnityEngine;

public class EnemyAlteredStates : MonoBehaviour
{
    /// <summary>
    /// Sibling EnemyBehaviour; every Apply method checks that its object is active before starting
    /// a coroutine, since Unity cannot start coroutines on an inactive object.
    /// </summary>
    private EnemyBehaviour enemy;
    private EventManager eventManager;
    /// <summary>
    /// Shared tuning values, including the default durations used when an Apply call gets -1.
    /// </summary>
    private AlteredStatesData data;
    /// <summary>
    /// Set by ApplyKnockback, then read on each step while IsKnocked and once more by
    /// CheckCollision's raycast.
    /// </summary>
    private Vector3 knockbackDirection;
    /// <summary>
    /// Handles to the running coroutines, kept so that a reapplied effect can stop its previous run
    /// first.
    /// </summary>
    private Coroutine rootCoroutine;
    private Coroutine stunCoroutine;
    private Coroutine electrifyCoroutine;
    private Coroutine shieldCoroutine;
    private Coroutine knockCoroutine;
    private Coroutine purifyCoroutine;
    /// <summary>
    /// Time gathered toward the next purify damage tick; reset when a tick lands and when purify
    /// ends.
    /// </summary>
    private float purifyTickTimer;

    /// <summary>
    /// When a flag is false, the matching Apply call does nothing. Stun is the exception, because
    /// ApplyStun's force argument overrides it. Knock and stun can also be switched at runtime.
    /// </summary>
    [Header("ALTERED STATES")]
    [SerializeField] private bool allowRoot = true;
    [SerializeField] private bool allowStun = true;
    [SerializeField] private bool allowKnock = true;
    [SerializeField] private bool allowElectrify = true;
    [SerializeField] private bool allowPurify = true;
    [SerializeField] private bool allowShield = false;

    [Header("PARTICLES")]
    [SerializeField] private ParticleSystem rootFX;
    [SerializeField] private ParticleSystem stunFX;
    [SerializeField] private ParticleSystem electrifyFX;
    [SerializeField] private ParticleSystem purifyFX;

    /// <summary>
    /// Enabled only while the shield runs; deflector events are matched against this exact
    /// collider.
    /// </summary>
    [SerializeField] private Collider shield;

    public bool IsRooted { get; private set; }
    public bool IsStunned { get; private set; }
    public bool IsPurified { get; private set; }
    public bool IsElectrified { get; private set; }
    public bool IsKnocked { get; private set; }
    public bool IsShielded { get; private set; }

    /// <summary>
    /// The handlers stay subscribed until OnDestroy, so a pooled enemy that is disabled still
    /// receives events; the activeInHierarchy checks in the Apply methods keep effects from
    /// starting.
    /// </summary>
    private void Awake()
    {
        enemy = GetComponent<EnemyBehaviour>();
        eventManager = AppController.Instance.GetEventManager();
        data = AppController.Instance.GetStatsManager().GetGeneralLibrary().alteredStates;

        eventManager.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
        eventManager.Subscribe<OnDamageSourceEnemyCollide>(OnDamageSourceEnemyCollide);
    }

    /// <summary>
    /// The knockback and purify coroutines only hold their flags for the duration; the actual push
    /// and damage happen here, on each physics step.
    /// </summary>
    void FixedUpdate()
    {
        if (enemy.gameObject.activeInHierarchy)
        {
            if (IsKnocked) ReceiveKnockback();
            if (IsPurified) ReceivePurify();
        }
    }

    /// <summary>
    /// Every flag is cleared here and all coroutines stop. A state cut short this way never runs
    /// its end step, so root and electrify are undone here; particles are not.
    /// </summary>
    private void OnDisable()
    {
        if (IsRooted) enemy.SetCanMove(true);
        if (IsElectrified) ResetElectrify();
        IsRooted = false;
        IsStunned = false;
        IsElectrified = false;
        IsKnocked = false;
        IsShielded = false;
        IsPurified = false;

        StopAllCoroutines();
    }

    private void OnDestroy()
    {
        eventManager.Unsubscribe<OnDamageSourceEnemyCollide>(OnDamageSourceEnemyCollide);
        eventManager.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
    }

    /// <summary>
    /// A duration of -1 selects the default from data. The coroutine being replaced never reaches
    /// its end step, but the new Root sets the same state again, so movement stays off the whole
    /// time.
    /// </summary>
    public void ApplyRoot(float duration)
    {
        if (allowRoot && enemy.gameObject.activeInHierarchy)
        {
            if (duration == -1) duration = data.eRootDuration;

            if (IsRooted) StopCoroutine(rootCoroutine);

            rootCoroutine = StartCoroutine(Root(duration));
        }            
    }

    /// <summary>
    /// ResetPath runs before SetCanMove(false) because ResetPath skips the agent once movement is
    /// disabled. The isPlaying check stops a re-root from restarting the particles.
    /// </summary>
    private IEnumerator Root(float duration)
    {
        enemy.ResetPath();

        IsRooted = true;

        if (!rootFX.isPlaying) rootFX.Play();
        enemy.SetCanMove(false);

        yield return new WaitForSeconds(duration);

        enemy.SetCanMove(true);
        rootFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        IsRooted = false;
    }

    /// <summary>
    /// force allows a stun even when allowStun is false. The | on two bools gives the same result
    /// as ||. The active check still applies.
    /// </summary>
    public void ApplyStun(float duration, bool force = false)
    {
        if ((allowStun | force) && enemy.gameObject.activeInHierarchy)
        {
            if (duration == -1) duration = data.eStunDuration;

            if (IsStunned) StopCoroutine(stunCoroutine);

            stunCoroutine = StartCoroutine(Stun(duration));
        }
    }

    /// <summary>
    /// Stun does not change movement itself: EnemyBehaviour skips its whole behaviour update while
    /// IsStunned, and EndAttack skips its delayed Move.
    /// </summary>
    private IEnumerator Stun(float duration)
    {
        enemy.ResetPath();

        IsStunned = true;

        stunFX.Play();

        yield return new WaitForSeconds(duration);

        stunFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        IsStunned = false;
    }

    /// <summary>
    /// Restarting first calls ResetElectrify, because the interrupted coroutine never reaches its
    /// own reset. Example with a slow of 0.3: the old run adds -0.3, the reset adds +0.3 and the
    /// new run adds -0.3, so the net change is -0.3 applied once.
    /// </summary>
    public void ApplyElectrify(float duration)
    {
        if (duration == -1) duration = data.eElectrifyDuration;
        if (allowElectrify && enemy.gameObject.activeInHierarchy)
        { 
            if (IsElectrified)
            {
                StopCoroutine(electrifyCoroutine);
                ResetElectrify();
            }

            electrifyCoroutine = StartCoroutine(Electrify(duration));
        }
    }

    /// <summary>
    /// Adds the negated slow and damage values. ResetElectrify adds them back with a positive sign,
    /// so each start needs exactly one reset: here, on reapply, or in OnDisable.
    /// </summary>
    private IEnumerator Electrify(float duration)
    {
        IsElectrified = true;

        enemy.AddSpeedIncrement(-data.eElectrifySlowReduction);
        enemy.AddReductionDamage(-data.eElectrifyDmgPercInc);

        electrifyFX.Play();

        yield return new WaitForSeconds(duration);

        ResetElectrify();
        electrifyFX.Stop();

        IsElectrified = false;
    }

    private void ResetElectrify()
    {
        enemy.AddSpeedIncrement(data.eElectrifySlowReduction);
        enemy.AddReductionDamage(data.eElectrifyDmgPercInc);
    }

    /// <summary>
    /// A reapply restarts only the duration; purifyTickTimer is kept, so a partly gathered tick
    /// carries over.
    /// </summary>
    public void ApplyPurify(float duration)
    {
        if (duration == -1) duration = data.ePurifyDuration;
        if (allowPurify && enemy.gameObject.activeInHierarchy)
        {
            if (IsPurified)
                StopCoroutine(purifyCoroutine);

            purifyCoroutine = StartCoroutine(Purify(duration));
        }
    }

    private IEnumerator Purify(float duration)
    {
        IsPurified = true;

        purifyFX.Play();

        yield return new WaitForSeconds(duration);

        purifyTickTimer = 0;
        purifyFX.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        IsPurified = false;
    }

    /// <summary>
    /// Each tick deals ePurifyDmg times the tick length, so ePurifyDmg acts as damage per second.
    /// Example: 10 damage with 0.5 s ticks deals 5 every 0.5 s. Setting the timer back to zero
    /// drops any time past the threshold.
    /// </summary>
    private void ReceivePurify()
    {
        purifyTickTimer += Time.deltaTime;
        if (purifyTickTimer >= data.ePurifyTickTime)
        {
            enemy.ForceReceiveDamage(data.ePurifyDmg * data.ePurifyTickTime);
            purifyTickTimer = 0;
        }
    }

    /// <summary>
    /// The duration is used exactly as passed; this method has no -1 default.
    /// </summary>
    public void ApplyShield(float duration)
    {
        if (allowShield && enemy.gameObject.activeInHierarchy)
        {
            if (IsShielded)
                StopCoroutine(shieldCoroutine);

            shieldCoroutine = StartCoroutine(Shield(duration));
        }
    }

    /// <summary>
    /// The active shield object lets deflector events match its collider. IsShielded makes
    /// EnemyBehaviour ignore projectiles marked as deflected by the player.
    /// </summary>
    private IEnumerator Shield(float duration)
    {
        IsShielded = true;
        shield.gameObject.SetActive(true);

        yield return new WaitForSeconds(duration);

        shield.gameObject.SetActive(false);
        IsShielded = false;
    }

    /// <summary>
    /// Turns back only player projectiles that hit this enemy's own shield. The projectile becomes
    /// an enemy source and is shot again from where it is, in the opposite direction, at 1.5 times
    /// the enemy's current bullet speed and with the enemy's damage. The cast relies on
    /// Projectile-type sources being ProjectileBehaviour.
    /// </summary>
    protected virtual void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        DamageSource ds = eventData.DamageSource;
        if (eventData.DeflectorCollider == shield && ds.GetDamageType() == DamageType.Projectile && 
            ds.GetSource() == Source.Player)
        {
            ProjectileBehaviour projectileBehaviour = (ProjectileBehaviour)ds;
            if (projectileBehaviour.IsDeflectable())
            {
                projectileBehaviour.ChangeSource(Source.Enemy);
                projectileBehaviour.Shoot(projectileBehaviour.GetPosition(), -projectileBehaviour.GetDirection(),
                                            enemy.GetCurrentBulletSpeed() * 1.5f, enemy.GetCurrentDamage(), true);
            }
        }
    }

    /// <summary>
    /// The direction does not need to be normalized, because it is normalized wherever it is used.
    /// </summary>
    public void ApplyKnockback(Vector3 direction)
    {
        if (allowKnock && enemy.gameObject.activeInHierarchy)
        {
            if (IsKnocked)
                StopCoroutine(knockCoroutine);

            knockbackDirection = direction;
            knockCoroutine = StartCoroutine(Knockback());
        }
    }

    /// <summary>
    /// The push lasts a fixed 0.1 s. The wall check runs once at the end: an obstacle within 5
    /// units along the push direction causes impact damage and a 2 s stun.
    /// </summary>
    private IEnumerator Knockback()
    {
        IsKnocked = true;

        yield return new WaitForSeconds(0.1f);

        CheckCollision();
        IsKnocked = false;
    }

    /// <summary>
    /// Moves the transform directly and bypasses the NavMeshAgent. Example: a force of 20 over the
    /// 0.1 s push moves the enemy about 2 units.
    /// </summary>
    private void ReceiveKnockback()
    {
        enemy.transform.position += data.eKnockForce * Time.deltaTime * knockbackDirection.normalized;
    }

    /// <summary>
    /// Only the Obstacles layer is tested. The stun is not forced, so an enemy with stun disallowed
    /// still takes the damage but is not stunned.
    /// </summary>
    private void CheckCollision()
    {
        if (Physics.Raycast(transform.position, knockbackDirection.normalized, 5f, 1<<LayerMask.NameToLayer("Obstacles")))
        {
            enemy.ForceReceiveDamage(data.eKnockDamage);
            ApplyStun(2f, false);
        }
    }

    /// <summary>
    /// Each effect gets -1 so that it uses its default duration. The knockback vector points from
    /// the damage source to the enemy, which pushes the enemy away from the hit. This handler does
    /// not check the source.
    /// </summary>
    private void OnDamageSourceEnemyCollide(OnDamageSourceEnemyCollide eventData)
    {
        if(eventData.EnemyHitbox == enemy.GetHitBox())
        {
            switch (eventData.DamageSource.GetEffect())
            {
                case Effect.Root: ApplyRoot(-1); break;
                case Effect.Stun:ApplyStun(-1, false); break;
                case Effect.Electrify: ApplyElectrify(-1); break;
                case Effect.Knockback: ApplyKnockback(enemy.GetPosition() - eventData.DamageSource.GetPosition()); break;
                case Effect.Purify: ApplyPurify(-1); break;
                default: break;
            }
        }
    }

    /// <summary>
    /// Runtime switches for the matching allow flags.
    /// </summary>
    public void CanBeKnocked(bool state)
    {
        allowKnock = state;
    }

    public void CanBeStunned(bool state)
    {
        allowStun = state;
    }
}
