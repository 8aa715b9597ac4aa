/*
 * Drives a thrown orb through four states: Rotating when enabled or caught, Going after Shoot,
 * Idle once it stops, and Coming after Recall until it is caught again. FixedUpdate moves the orb
 * according to the current state, and TriggerHit uses the same state to decide the damage for
 * enemy hits and whether deflector or obstacle events are published. The owner and its orb stats
 * are read once in Awake, so the active player must already be a Spark when the orb is created.
 * Every catch resets the state to Rotating and hands the orb back to the owner.
 */
using Dorradex.Managers;
using UnityEngine;

public class MagicOrbBehaviour : DamageSource
{
    /// <summary>
    /// Cached in Awake by casting the active player to Spark.
    /// </summary>
    private Spark owner;
    private MagicOrbStats stats;
    private MagicOrbState state;
    private Vector3 originPosition;
    private Vector3 targetPosition;
    /// <summary>
    /// Set per shot; when false, the first enemy hit on the way out shortens the flight.
    /// </summary>
    private bool pierce;
    private float minDmg;
    /// <summary>
    /// Base damage for the current shot; TriggerHit rebuilds the damage field from it on every
    /// enemy hit.
    /// </summary>
    private float initDamage;

    protected override void Awake()
    {
        base.Awake();
        type = DamageType.MagicOrb;
        owner = (Spark)RunManager.Instance.GetActivePlayer();
        stats = owner.GetMagicOrbStats();
        trigger = GetComponent<Collider>();
    }

    protected override void OnEnable() 
    {
        base.OnEnable();
        // Every re-enabled orb starts out Rotating, so a leftover Going or Coming state cannot
        // continue.
        state = MagicOrbState.Rotating;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        UpdatePosition();
    }
    
    /// <summary>
    /// Updates the movement checking states
    /// </summary>
    private void UpdatePosition()
    {
        if (state == MagicOrbState.Going)
        {
            // Lerp toward the target by a fraction of the remaining gap each step, so the orb
            // slows as it arrives. For example, forwardSpeed 5 with a 0.02 step closes 10% of the
            // gap each step.
            transform.position = Vector3.Lerp(transform.position, targetPosition, stats.forwardSpeed * Time.deltaTime);

            // The eased approach would take a long time to cover the last unit, so the orb
            // switches to Idle within 1 unit.
            if (Vector3.Distance(transform.position, targetPosition) <= 1f)
            {
                state = MagicOrbState.Idle;
            }
        }
        else if (state == MagicOrbState.Coming)
        {
            // The target is taken again every step so the orb follows a moving owner, at
            // fire-point height.
            targetPosition = owner.GetPosition();
            targetPosition.y = owner.GetFirePoint().position.y;
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, stats.backwardSpeed * Time.deltaTime);
            LookAt(Quaternion.LookRotation(targetPosition - transform.position));

            // Catches within 3 units of the owner rather than waiting to reach the exact point.
            if (Vector3.Distance(transform.position, targetPosition) <= 3f)
            {
                CatchMagic();
            }
        }
    }

    public void CatchMagic()
    {
        state = MagicOrbState.Rotating;
        // Deactivates the orb before handing it to the owner; OnEnable resets the state again on
        // reuse.
        gameObject.SetActive(false);
        owner.CatchMagic(this);
    }

    public void Recall()
    {
        state = MagicOrbState.Coming;
    }
    
    /// <summary>
    /// Shoots the magic orb with a new direction position and other params
    /// </summary>
    public void Shoot(Vector3 newPosition, Vector3 newDirection, float newDamage, bool newPierce, float minDamage)
    {
        state = MagicOrbState.Going;
        transform.position = newPosition;
        // The y component is flattened, so the orb always flies level however the aim vector is
        // tilted.
        direction = new Vector3(newDirection.x, 0f, newDirection.z).normalized;
        LookAt(Quaternion.LookRotation(direction));
        SetEnableTrigger(true);
        pierce = newPierce;
        initDamage = newDamage;
        minDmg = minDamage;
        originPosition = transform.position;
        // The flight end is fixed at launch: the start point plus travelDistance along the
        // flattened direction.
        targetPosition = newPosition + direction * stats.travelDistance;
    }

    /// <summary>
    /// Trigers the orb collider
    /// </summary>
    protected override void TriggerHit(Collider collider)
    {   
        // An Idle orb ignores every trigger, including the ones handled by the base class.
        if (state != MagicOrbState.Idle)
        {
            base.TriggerHit(collider);
            
            if (collider.gameObject.layer == LayerMask.NameToLayer("Enemy Combat") && currSource == Source.Player)
            {
                // damage is rebuilt here after base.TriggerHit has already run for this collider.
                damage = initDamage;

                if (state == MagicOrbState.Going && owner.GetVariant() == CharacterVariant.Gamma)
                {
                    float distance = Vector3.Distance(originPosition, transform.position);
                    // For Gamma, damage grows with distance flown. For example, with
                    // travelDistance 20, a hit 8.5 units out gives 8.5 / 17 = 0.5, so 0.5 ×
                    // initDamage + minDmg; with initDamage 10 and minDmg 2 that is 7. The ratio is
                    // clamped between 0 and 1.
                    damage = Mathf.Clamp(distance / (stats.travelDistance - 3f), 0f, 1f) * initDamage + minDmg;
                }

                if (state == MagicOrbState.Coming && owner.GetVariant() == CharacterVariant.Gamma)
                {
                    damage = minDmg;
                }
                
                if (state == MagicOrbState.Going && !pierce)
                {
                    // Without pierce, the target is pulled to 3 units past the hit, so the orb
                    // soon goes Idle.
                    targetPosition = transform.position + direction * 3f;
                }
            }
            else if (collider.gameObject.layer == LayerMask.NameToLayer("Deflectors") && state == MagicOrbState.Rotating)
            {
                eventBus.Publish<OnDamageSourceDeflectorCollide>(new OnDamageSourceDeflectorCollide(this, collider));
            }
            else if (collider.gameObject.layer == LayerMask.NameToLayer("Obstacles") && state == MagicOrbState.Going)
            {
                state = MagicOrbState.Idle;
                eventBus.Publish<OnDamageSourceObstacleCollide>(new OnDamageSourceObstacleCollide(this, collider));
            }
        }   
    }
    
    public MagicOrbState GetState() { return state; }

    public override void SetDamage(float newDamage)
    {
        base.SetDamage(newDamage);
        // Keeps initDamage in step with the new value so later enemy hits start from it.
        initDamage = newDamage;
    }
}
