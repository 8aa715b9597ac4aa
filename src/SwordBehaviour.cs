/*
 * Moves a thrown sword through four states: Idle in hand, Going after Shoot, Fixed once stuck, and
 * Coming after RecoverSword until it is caught. FixedUpdate moves it toward a target that was set
 * either at the throw or from the owner's current position. LateUpdate keeps an Idle sword
 * attached to the owner's particles root. Owner calls hide and show the hand mesh at throw and
 * catch. Reaching the end of the throw or hitting an obstacle fixes the sword in place, stops its
 * spin and publishes an event. The owner is cast from the active player in Awake, so the active
 * player must be a Slasher.
 */
using Dorradex.Managers;
using UnityEngine;

public class SwordBehaviour : DamageSource
{   
    #region Variables
    [Header("SWORD")]
    [SerializeField] private Transform swordMesh;
    [SerializeField] private ParticleSystem swordSpinPS;
    /// <summary>
    /// Cached in Awake by casting the active player to Slasher.
    /// </summary>
    private Slasher owner;
    private SwordState state;
    private float forwardSpeed;
    private float backwardSpeed;
    private Vector3 targetPosition;
    #endregion

    protected override void Awake()
    {
        base.Awake();
        type = DamageType.Sword;
        owner = (Slasher)RunManager.Instance.GetActivePlayer();
        trigger = GetComponent<Collider>();
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        UpdatePosition();
    }

    private void LateUpdate()
    {
        // Runs after the movement updates, so an Idle sword sits on the owner's particles root
        // every frame.
        if (state == SwordState.Idle)
            transform.position = owner.GetParticlesRoot().position;
    }

    /// <summary>
    /// Updates the movement of the position
    /// </summary>
    private void UpdatePosition()
    {
        if (state == SwordState.Going)
        {
            // The outbound throw moves at a constant forwardSpeed, unlike the eased movement of
            // the magic orb.
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, forwardSpeed * Time.deltaTime);

            // Within 1 unit of the throw end, the sword sticks in place: its collider is turned
            // off, the spin stops and the blade is tilted 70°.
            if (Vector3.Distance(transform.position, targetPosition) < 1f)
            {
                state = SwordState.Fixed;
                trigger.enabled = false;
                swordMesh.GetComponent<CFX_AutoRotate>().rotation = Vector3.zero;
                swordMesh.localRotation = Quaternion.Euler(70f, 0f, 0f);
                swordSpinPS.Stop();
                eventBus.Publish<OnSwordFixed>(new OnSwordFixed(this));
            }
        }
        else if (state == SwordState.Coming)
        {
            // The target follows the owner every step, at fire-point height.
            targetPosition = owner.GetPosition();
            targetPosition.y = owner.GetFirePoint().position.y;
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, backwardSpeed * Time.deltaTime);
            LookAt(Quaternion.LookRotation(targetPosition - transform.position));

            // The sword catches only when it is within 0.2 units of the owner, much closer than
            // the orb's 3.
            if (Vector3.Distance(targetPosition, transform.position) < 0.2f)
            {
                CatchSword();
            }
        }
    }

    /// <summary>
    /// Stops the sword in the player hands so it can be used
    /// </summary>
    public void CatchSword()
    {
        state = SwordState.Idle;
        SetEnableTrigger(false);
        // Shows the sword in the owner's hand again before this object is disabled.
        owner.SetSwordMesh(true);
        Disable();
    }

    /// <summary>
    /// Recalls the sword after inputing forwards
    /// </summary>
    public void RecoverSword(float speed)
    {
        state = SwordState.Coming;
        SetEnableTrigger(false);
        // The collider is turned on again so the returning sword can hit things on its way back.
        trigger.enabled = true;
        backwardSpeed = speed;
        swordSpinPS.Play();
        // Restarts the spin animation and particles that were stopped when the sword stuck.
        swordMesh.GetComponent<CFX_AutoRotate>().rotation = new Vector3(500f, 0f, 0f);
    }

    /// <summary>
    /// Shoots the sword at the direction towards a distance with an speed and damage
    /// </summary>
    public void Shoot(Vector3 newPosition, Vector3 newDirection, float newDamage, float throwDistance, float newSpeed)
    {
        owner.SetSwordMesh(false);
        transform.position = newPosition;
        state = SwordState.Going;
        trigger.enabled = true;
        // Resets the base class's life and active timers for each new throw.
        lifeTimer = 0f;
        activeTimer = 0f;
        direction = new Vector3(newDirection.x, 0f, newDirection.z).normalized;
        // The end point is fixed at launch from the flattened direction and the charged distance.
        targetPosition = transform.position + direction * throwDistance;
        LookAt(Quaternion.LookRotation(direction));
        damage = newDamage;
        forwardSpeed = newSpeed;
        swordSpinPS.Play();
        swordMesh.GetComponent<CFX_AutoRotate>().rotation = new Vector3(500f, 0f, 0f);
    }

    /// <summary>
    /// Action from the DamageSource of when the sword collides to an obstacle or deflector
    /// </summary>
    /// <param name="collider"></param>
    protected override void TriggerHit(Collider collider)
    {
        // An Idle sword in hand ignores every trigger.
        if (state != SwordState.Idle)
        {
            base.TriggerHit(collider);
            
            // A deflector publishes an event in any non-Idle state, including a returning sword.
            if (collider.gameObject.layer == LayerMask.NameToLayer("Deflectors"))
            {
                eventBus.Publish<OnDamageSourceDeflectorCollide>(new OnDamageSourceDeflectorCollide(this, collider));
            }
            else if (collider.gameObject.layer == LayerMask.NameToLayer("Obstacles") && state == SwordState.Going)
            {
                // An obstacle only stops a sword that is still Going. It sticks with a 20° tilt
                // instead of the 70° used at the end of a full throw.
                state = SwordState.Fixed;
                trigger.enabled = false;
                swordMesh.GetComponent<CFX_AutoRotate>().rotation = Vector3.zero;
                swordMesh.localRotation = Quaternion.Euler(20f, 0f, 0f);
                swordSpinPS.Stop();
                eventBus.Publish<OnDamageSourceObstacleCollide>(new OnDamageSourceObstacleCollide(this, collider));
            }
        }   
    }

    public SwordState GetState() { return state; }
}
