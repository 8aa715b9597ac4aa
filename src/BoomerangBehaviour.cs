/*
 * Drives one thrown boomerang through a state machine. Shoot puts it in Going, and FixedUpdate
 * eases it toward a point travelDistance ahead. Near that point it switches to Floating for
 * timeFloating seconds, then to Coming, where it homes on the owner at fire-point height until
 * CatchBoomerang disables it and tells the owner. Hitting an obstacle while Going skips straight
 * to Coming. Stats are fetched from the owner in Awake, and SetMaxDistance changes the
 * travelDistance that the next Shoot uses.
 */
using Dorradex.Managers;
using UnityEngine;


public class BoomerangBehaviour : DamageSource
{
    private Eradicator owner = null;
    private BoomerangStats stats;
    private BoomerangState state = BoomerangState.Idle;
    private Vector3 targetPosition;

    [Header("BOOMERANG")]
    [SerializeField]
    private GameObject root;
    [SerializeField]
    private Collider triggerH;
    [SerializeField]
    private Collider triggerV;
    [SerializeField]
    private Collider deflectorV;
    [SerializeField]
    private Collider deflectorH;

    protected override void Awake()
    {
        base.Awake();
        type = DamageType.Boomerang;
        // The active player is cast to Eradicator, so it must be that type when a boomerang is
        // created, or the cast throws.
        owner = (Eradicator)RunManager.Instance.GetActivePlayer();
        stats = owner.GetBoomerangStats();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // A pooled boomerang that is re-enabled starts in Idle, so it stays still until Shoot is
        // called, whatever state it was in when disabled.
        state = BoomerangState.Idle;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        UpdatePosition();
    }

    protected void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Obstacles") && state == BoomerangState.Going)
        {
            state = BoomerangState.Coming;
            audioEntity.Play("HitWall");
            eventBus.Publish(new OnDamageSourceObstacleCollide(this, collision.collider));
        }
    }

    private void UpdatePosition()
    {
        if (state == BoomerangState.Floating)
        {
            // Scheduled once per float; Shoot cancels a call still pending from an earlier throw.
            if (!IsInvoking("ChangeToComing")) Invoke("ChangeToComing", stats.timeFloating);
        }
        else if (state == BoomerangState.Going)
        {
            // Lerp with a factor of forwardSpeed times deltaTime moves a fixed fraction of the
            // remaining gap each step, so the boomerang slows as it nears the target; with
            // forwardSpeed 5 and a 0.02 s step it closes 10% of the gap per step.
            transform.position = Vector3.Lerp(transform.position, targetPosition, stats.forwardSpeed * Time.deltaTime);
            // The 1-unit tolerance is needed because Lerp approaches the target asymptotically and
            // would never reach it exactly.
            if (Vector3.Distance(transform.position, targetPosition) <= 1f)
            {
                state = BoomerangState.Floating;
            }
        }
        else if (state == BoomerangState.Coming)
        {
            // The target is recomputed every step so the boomerang follows a moving player; its
            // height is taken from the fire point rather than the player's position.
            targetPosition = owner.GetPosition();
            targetPosition.y = owner.GetFirePoint().position.y;
            // MoveTowards moves at a constant backwardSpeed and never overshoots the target.
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, stats.backwardSpeed * Time.deltaTime);
            LookAt(Quaternion.LookRotation(targetPosition - transform.position));
            // A return within 0.3 units counts as a catch.
            if (Vector3.Distance(transform.position, targetPosition) <= 0.3f)
            {
                CatchBoomerang();
            }
        }
    }

    private void ChangeToComing()
    {
        state = BoomerangState.Coming;
    }

    public void CatchBoomerang()
    {
        state = BoomerangState.Idle;
        Disable();
        owner.CatchBoomerang();
        eventBus.Publish(new OnGrabBoomerang(this));
    }

    public void Shoot(Vector3 newPosition, Vector3 newDirection, float newDamage)
    {
        CancelInvoke("ChangeToComing");
        state = BoomerangState.Going;
        transform.position = newPosition;
        // Height is dropped and the vector normalized, so the throw stays level and travelDistance
        // below is measured in world units regardless of aim height.
        direction = new Vector3(newDirection.x, 0, newDirection.z).normalized;
        LookAt(Quaternion.LookRotation(direction));
        SetEnableTrigger(true);
        // Root rotation is reset before the Gamma rotation is applied, so repeated throws do not
        // add up to 180, 270 and so on.
        root.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
        if (owner.GetVariant() == CharacterVariant.Gamma)
        {
            root.transform.Rotate(Vector3.forward, 90);
        }
        damage = newDamage;
        // The turn-around point is fixed at throw time from the current travelDistance.
        targetPosition = newPosition + direction * stats.travelDistance;
    }

    protected override void TriggerHit(Collider collider)
    {
        base.TriggerHit(collider);

        // The enemy-hit sound plays only while the boomerang counts as a player source.
        if (collider.gameObject.layer == LayerMask.NameToLayer("Enemy Combat") && currSource == Source.Player)
        {
            audioEntity.Play("HitEnemy");
        }
        else if (collider.gameObject.layer == LayerMask.NameToLayer("Deflectors") && state == BoomerangState.Coming && currSource == Source.Player)
        {
            eventBus.Publish(new OnDamageSourceDeflectorCollide(this, collider));
        }
    }

    protected override void SetEnableTrigger(bool state)
    {
        // Gamma, whose root is rotated 90 degrees in Shoot, uses triggerV and deflectorV. Every
        // other variant uses triggerH and deflectorH.
        if (owner.GetVariant() == CharacterVariant.Gamma)
        {
            trigger = triggerV;
            deflector = deflectorV;
        }
        else
        {
            trigger = triggerH;
            deflector = deflectorH;
        }

        // Either collider may be left unassigned on the prefab; the null checks skip it.
        if (trigger != null)
        {
            trigger.enabled = state;
        }
        if (deflector != null)
        {
            deflector.enabled = state;
        }

    }


    //--------- GETTERS & SETTERS -----------// 

    public BoomerangState GetState()
    {
        return state;
    }

    public void SetState(BoomerangState newState)
    {
        state = newState;
    }

    /// <summary>
    /// This takes effect on the next Shoot, since targetPosition is computed only there.
    /// </summary>
    public void SetMaxDistance(float maxDistance)
    {
        stats.travelDistance = maxDistance;
    }
}
