/*
 * Base Unity component for anything that deals damage through collider contact. It sorts contacts
 * by collider layer and by whether it currently acts for the player or the enemy side. It reports
 * hits and effect start and stop as events on the shared event manager instead of changing health
 * itself. Per-activation state is reloaded from the serialized initial values in OnEnable, counted
 * down through CheckTimers in FixedUpdate, and undone in OnDisable, which resets any effects still
 * applied. Single-hit sources hit on trigger entry, and tick sources hit on trigger stay behind a
 * per-collider cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Dorradex.Managers;

/// <summary>
/// Parent class that describe a damage source entity that can collide with entities
/// </summary>

public class DamageSource : MonoBehaviour
{
    protected int id; // enemy id
    protected Source currSource; // can influences the sort of collisions of the entity
    protected Effect currEffect; // effect that applies on entities that collide with this entity
    protected DamageType type; // entity type

    /// <summary>
    /// Countdowns reloaded from activeTime and lifeTime in OnEnable and decreased in CheckTimers; a
    /// configured time of zero means the matching countdown never runs.
    /// </summary>
    protected float activeTimer;
    protected float lifeTimer;
    protected List<Collider> effectedEntities; // all entities effected by this damage source
    protected List<Collider> entitiesWithTick; // entities with hit cooldown
    protected Vector3 direction; // where the damage source is going

    protected EventManager eventBus;
    protected AudioEntity audioEntity;
    protected int effectId; // used for multi effect damage sources
    protected int currSkillId; // used for skill effects
    /// <summary>
    /// Value currSkillId is restored to on every OnEnable; Awake sets it to -1 until
    /// SetInitialSkillId overrides it.
    /// </summary>
    protected int initialSkillId;

    protected Collider trigger; // main collider of damage source
    protected float tickTime; // hit rate of damage

    [Header("DAMAGE SOURCE")]
    [SerializeField] protected float damage; // how much damage the source does
    [SerializeField] protected HitType hitType; // onlyOne (only hit one time) or tick (hit many times after hit cooldown)
    [SerializeField] protected EffectType effectType; // onTrigger (applies effect on collusion) or onStay (applies effect when in a triggerzone and stop when exit)
    [SerializeField] protected Effect initialEffect; // enemy initial effect
    [SerializeField] protected Source initialSource; // entity initial source
    [SerializeField] protected float activeTime; // used for lasers. Defines the time of trigger is active after laser emission. The narrow part
    [SerializeField] protected float lifeTime; // defines how much time the damage source is alive before disable itself
    [SerializeField] protected Collider deflector;

    protected virtual void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();
        effectedEntities = new List<Collider>();
        entitiesWithTick = new List<Collider>();
        audioEntity = GetComponent<AudioEntity>();
        trigger = GetComponent<Collider>();
        // Default hit cooldown; together with GetDamage it turns the damage field into a
        // per-second rate for tick sources.
        tickTime = 0.5f;
        initialSkillId = -1;
    }

    protected virtual void OnEnable()
    {
        // Each activation restores effect, source, skill id and timers from the initial values, so
        // changes made through ChangeSource, ChangeEffect or ChangeSkillId last only until the
        // next enable.
        currEffect = initialEffect;
        currSource = initialSource;
        activeTimer = activeTime;
        lifeTimer = lifeTime;
        currSkillId = initialSkillId;
        effectId = 0;
        // Deactivating the GameObject stops its coroutines, so EntityStartTick may never have
        // removed its collider; clearing here keeps colliders from staying on cooldown forever.
        entitiesWithTick.Clear();
        SetEnableTrigger(true);
    }

    protected virtual void FixedUpdate()
    {
        CheckTimers();
    }

    private void OnTriggerEnter(Collider collider)
    {
        // Deflector and obstacle contacts, and every contact of a non-tick source, count as a hit
        // on entry; tick sources on combat layers are hit from OnTriggerStay instead, on the first
        // physics step the collider remains inside.
        if (collider.gameObject.layer == LayerMask.NameToLayer("Deflectors") || collider.gameObject.layer == LayerMask.NameToLayer("Obstacles") || hitType != HitType.Tick)
        {
            TriggerHit(collider);
        }

        // OnStay effects start on entry and end in OnTriggerExit; ApplyEffect itself ignores
        // colliders outside the two combat layers.
        if (effectType == EffectType.OnStay)
        {
            ApplyEffect(collider);
        }
    }

    private void OnTriggerStay(Collider collider)
    {
        if (hitType == HitType.Tick)
        {
            if (collider.gameObject.layer == LayerMask.NameToLayer("Player Combat") || collider.gameObject.layer == LayerMask.NameToLayer("Enemy Combat"))
            {
                // A collider is skipped while its EntityStartTick cooldown runs, so with tickTime
                // 0.5 an entity that stays inside is hit about twice a second.
                if (!entitiesWithTick.Contains(collider))
                {
                    TriggerHit(collider);
                }
            }
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (effectType == EffectType.OnStay)
        {
            ResetEffect(collider);
        }
    }

    protected virtual void OnDisable()
    {
        // Walks backwards because ResetEffect removes entries from this list during the loop;
        // destroyed or inactive entities get no reset event and are only dropped by the Clear
        // below.
        for (int i = effectedEntities.Count - 1; i >= 0; i--)
        {
            if (effectedEntities[i] != null && effectedEntities[i].gameObject.activeInHierarchy)
            {
                ResetEffect(effectedEntities[i]);
            }
        }
        effectedEntities.Clear();
    }

    public virtual void Disable()
    {
        SetEnableTrigger(false);
        gameObject.SetActive(false);
    }

    protected virtual void CheckTimers()
    {
        // Inside FixedUpdate, Time.deltaTime is the fixed step. When activeTime runs out, only the
        // colliders switch off and the object stays active; when lifeTime runs out, the whole
        // object is disabled.
        if (activeTime != 0) // lasers
        {
            activeTimer -= Time.deltaTime;
            if (activeTimer <= 0)
            {
                SetEnableTrigger(false);
            }
        }

        if (lifeTime != 0)
        {
            lifeTimer -= Time.deltaTime;
            if (lifeTimer <= 0)
            {
                Disable();
            }
        }
    }

    protected virtual void TriggerHit(Collider collider)
    {
        if (effectType == EffectType.OnTrigger) // onStay effect is applied only once
        {
            ApplyEffect(collider);
        }

        // Only opposing sides count: a player combat collider is hit only by enemy-side sources,
        // and an enemy combat collider only by player-side sources. The cooldown starts before the
        // event is published, and applying the damage is left to the event's subscribers.
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player Combat") && currSource == Source.Enemy)
        {
            if (hitType == HitType.Tick)
            {
                StartCoroutine(EntityStartTick(collider));
            }
            eventBus.Publish(new OnDamageSourcePlayerCollide(this, collider));
        }
        else if (collider.gameObject.layer == LayerMask.NameToLayer("Enemy Combat") && currSource == Source.Player)
        {
            if (hitType == HitType.Tick)
            {
                StartCoroutine(EntityStartTick(collider));
            }
            eventBus.Publish(new OnDamageSourceEnemyCollide(this, collider));
        }
    }

    // Tick hit of a single entity
    protected IEnumerator EntityStartTick(Collider collider)
    {
        // Keeps the collider in entitiesWithTick for tickTime seconds; OnTriggerStay and the
        // laser's sphere cast skip colliders in this list.
        entitiesWithTick.Add(collider);
        yield return new WaitForSeconds(tickTime);
        entitiesWithTick.Remove(collider);
    }

    protected virtual void ApplyEffect(Collider collider)
    {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player Combat") || collider.gameObject.layer == LayerMask.NameToLayer("Enemy Combat"))
        {
            if (currEffect != Effect.None)
            {
                eventBus.Publish(new OnDamageSourceApplyEffect(this, collider));
                // Recorded so OnDisable can publish a reset for every effect still active.
                effectedEntities.Add(collider);
            }
        }
    }

    protected virtual void ResetEffect(Collider collider)
    {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player Combat") || collider.gameObject.layer == LayerMask.NameToLayer("Enemy Combat"))
        {
            eventBus.Publish(new OnDamageSourceResetEffect(this, collider));
            effectedEntities.Remove(collider);
        }
    }

    protected virtual void SetEnableTrigger(bool state)
    {
        if (trigger != null)
        {
            trigger.enabled = state;
        }
        if (deflector != null)
        {
            deflector.enabled = state;
        }
    }

    public int GetId()
    {
        return id;
    }

    public void SetId(int newId)
    {
        id = newId;
    }

    public DamageType GetDamageType()
    {
        return type;
    }

    public Source GetSource()
    {
        return currSource;
    }

    public Source GetInitialSource()
    {
        return initialSource;
    }

    public void SetInitialSource(Source newSource)
    {
        // Sets both the stored and the current source, so the change applies now and survives the
        // next OnEnable, unlike ChangeSource.
        initialSource = currSource = newSource;
    }

    public virtual void ChangeSource(Source newSource)
    {

        currSource = newSource;
    }

    public HitType GetHitType()
    {
        return hitType;
    }

    public void SetHitType(HitType newHitType)
    {
        hitType = newHitType;
    }

    public Vector3 GetDirection()
    {
        return direction;
    }

    public virtual float GetDamage()
    {
        // Tick sources scale damage by the hit cooldown: damage 10 with tickTime 0.5 gives 5 per
        // hit, and two hits per second keep the rate at 10 per second.
        if (hitType == HitType.Tick) return damage * tickTime;
        return damage;
    }

    public virtual void SetDamage(float newDamage)
    {
        damage = newDamage;
    }

    public Vector3 GetPosition()
    {
        return transform.position;
    }

    public void SetPosition(Vector3 newPosition)
    {
        transform.position = newPosition;
    }

    public void LookAt(Quaternion newRotation)
    {
        transform.rotation = newRotation;
    }

    public float GetActiveTime()
    {

        return activeTime;
    }

    public void SetActiveTime(float newTime)
    {
        // Only the configured time changes; activeTimer picks it up on the next OnEnable or
        // ProjectileBehaviour.Shoot.
        activeTime = newTime;
    }

    public float GetLifeTime()
    {
        return lifeTime;
    }

    public void SetLifeTime(float newLifeTime)
    {
        // Resets the running countdown too, so the new lifetime counts from now.
        lifeTime = lifeTimer = newLifeTime;
    }

    public void SetInitialEffect(Effect newEffect)
    {
        initialEffect = currEffect = newEffect;
    }

    public void ChangeEffect(Effect newEffect)
    {
        currEffect = newEffect;
    }

    public Effect GetEffect()
    {
        return currEffect;
    }

    public virtual void SetSize(float size)
    {
        transform.localScale = Vector3.one * size;
    }

    public float GetSize()
    {
        return transform.localScale.x;
    }

    public EffectType GetEffectType()
    {
        return effectType;
    }

    public int GetEffectId()
    {
        return effectId;
    }

    public void SetEffectId(int newEffectId)
    {
        effectId = newEffectId;
    }

    public AudioEntity GetAudioEntity()
    {
        return audioEntity;
    }

    public void SetInitialSkillId(int newId)
    {
        initialSkillId = currSkillId = newId;
    }

    public void ChangeSkillId(int newId)
    {
        currSkillId = newId;
    }

    public int GetSkillId()
    {
        return currSkillId;
    }

    public Collider GetDeflectorTrigger()
    {
        return deflector;
    }

    public void SetTrigger(Collider newTrigger)
    {
        trigger = newTrigger;
    }

    public Collider GetTrigger()
    {
        return trigger;
    }

    public void SetTickTime(float newTickTime)
    {
        tickTime = newTickTime;
    }
}
