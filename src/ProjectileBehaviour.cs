/*
 * Moving damage source. Shoot places and aims it, and FixedUpdate runs the inherited timers and
 * then moves it on the horizontal plane at speed, steering toward a followed transform while it is
 * enemy-side. Contact handling extends the base: it counts enemy and wall bounces when enabled,
 * reports deflector contacts, and destroys the projectile on obstacles. Destroy hides the mesh and
 * trigger at once, publishes OnProjectileDestroy and deactivates after collisionDelay; an active
 * meshRoot marks a live projectile. The DestroyAllBullets event calls Destroy on every subscribed
 * projectile.
 */
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class ProjectileBehaviour : DamageSource
{
    [Header("PROJECTILE")]
    [SerializeField] private GameObject meshRoot;

    [SerializeField] private float collisionDelay;
    [SerializeField] private ProjCollisionFX collisionFX; // feedback sound and particle when projectile hits
    [Header("Deflectable")]
    [SerializeField] private bool initialDeflectable;
    [SerializeField] private Renderer meshRenderer;
    [SerializeField] private DeflectModification deflectModification; // can projectile's trajectory be changed when deflected?
    [Header("Pierce")]
    [SerializeField] private bool initialPierce; // has piercing effect (only hit once but can go through multiple entity targets)
    [SerializeField] private bool canModifyPierce; // can piercing settings be changed after enemy declaration?
    [SerializeField] private GameObject pierceTrail;
    [SerializeField] private List<TrailRenderer> visualTrails;
    [Header("Collision")]
    [SerializeField] private bool collideWithObstacles = true;
                     /// <summary>
                     /// Runtime copy of collideWithObstacles, restored on every enable and changed
                     /// by ChangeObstacleCollision.
                     /// </summary>
                     private bool collisionWithObstacles; // can it destroy when touch the first obstacle (like walls)?

    private bool deflectable;
    private bool isShot; // can it move?
    private bool pierce;

    private bool bounceWithWalls;
    private bool bounceWithEnemies;
    private int currEnemyBounces;
    private int currWallBounces;

    private float speed;
    private Transform targetToFollow; // transform to follow (used for enemies)

    private ProjectileAdditionalMovement[] movements;

    public bool EnemyProjDeflectedByPlayer { get; set; } // if an enemy proj is modified its cannot hit the Player

    protected override void Awake()
    {
        base.Awake();
        type = DamageType.Projectile;
        movements = GetComponents<ProjectileAdditionalMovement>();
        trigger = GetComponent<Collider>();        
        // Stays subscribed while inactive; Destroy on an inactive projectile does nothing because
        // its meshRoot is not active in the hierarchy.
        eventBus.Subscribe<DestroyAllBullets>(DestroyAllBullets);
    }

    protected override void OnEnable()
    {
        // base.OnEnable runs first so currSource is back to initialSource before ChangeDeflectable
        // recolours the mesh by side.
        base.OnEnable();
        meshRoot.SetActive(true);
        ChangeDeflectable(initialDeflectable);
        // force applies initialPierce even when canModifyPierce is false.
        ChangePierce(initialPierce, true);
        currEnemyBounces = 0;
        currWallBounces = 0;
        isShot = false;
        EnemyProjDeflectedByPlayer = false;
        collisionWithObstacles = collideWithObstacles;
        bounceWithWalls = false;
        bounceWithEnemies = false;
        targetToFollow = null;
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
        UpdatePosition();
    }

    protected void OnCollisionEnter(Collision collision)
    {
        // Physical collisions with obstacles destroy a moving projectile regardless of
        // collisionWithObstacles, which only governs trigger contacts.
        if (collision.gameObject.layer == LayerMask.NameToLayer("Obstacles") && isShot)
        {
            Destroy();
        }
    }
    private void OnDestroy()
    {
        eventBus.Unsubscribe<DestroyAllBullets>(DestroyAllBullets);
    }
    protected override void CheckTimers()
    {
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
                // Expiry goes through Destroy instead of Disable, so the mesh hides,
                // OnProjectileDestroy is published and deactivation waits collisionDelay.
                Destroy();
            }
        }
    }

    protected override void TriggerHit(Collider collider)
    {
        // The base handles damage and effects first. Bounce counts grow only while the matching
        // flag is on, and enemy bounces only for player-side projectiles. The deflector event is
        // published whether or not wall bouncing is on.
        base.TriggerHit(collider);

        // add bounce count
        if (collider.gameObject.layer == LayerMask.NameToLayer("Enemy Combat") && currSource == Source.Player)
        {
            if (bounceWithEnemies)
            {
                currEnemyBounces++;
            }
        }
        else if (collider.gameObject.layer == LayerMask.NameToLayer("Deflectors"))
        {
            if (bounceWithWalls)
            {
                currWallBounces++;
            }
            eventBus.Publish(new OnDamageSourceDeflectorCollide(this, collider));
        }
        else if (collider.gameObject.layer == LayerMask.NameToLayer("Obstacles") && collisionWithObstacles)
        {
            // Trigger contact with an obstacle ends the projectile only while
            // collisionWithObstacles is set.
            Destroy();
            eventBus.Publish(new OnDamageSourceObstacleCollide(this, collider));
        }
    }
    private void UpdatePosition()
    {
        // homing mechanics
        if (targetToFollow != null)
        {

            if (currSource == Source.Enemy) // only works for enemies
            {
                // Homing flattens the target direction. The position moves straight along it,
                // while the rotation turns only part of the way toward it each step, by a Lerp
                // factor of Time.deltaTime.
                direction = targetToFollow.position - transform.position;
                direction.y = 0f;
                LookAt(Quaternion.LookRotation(Vector3.Lerp(transform.forward, direction, Time.deltaTime), transform.up));
            }
            else
            {
                // Once the projectile is no longer enemy-side, the target is dropped for good, so
                // homing does not resume if the source changes back.
                targetToFollow = null;
            }
        }
        if (isShot)
        {
            // direction is normalised here, so only speed sets the pace: speed 12 with a 0.02 s
            // step moves 0.24 units.
            transform.position += speed * Time.deltaTime * direction.normalized;
        }
    }
    public void Shoot(Vector3 newPosition, Vector3 newDirection, float bulletSpeed, float newDamage, bool move = true)
    {
        damage = newDamage;
        // Timers are reloaded here as well as in OnEnable, and y is zeroed so flight stays
        // horizontal. With move false the projectile stays put, since isShot is set only here.
        activeTimer = activeTime;
        lifeTimer = lifeTime;
        transform.position = newPosition;
        direction = newDirection;
        direction.y = 0f;
        speed = bulletSpeed;
        LookAt(Quaternion.LookRotation(direction, transform.up));
        if (move)
        {
            isShot = true;
        }

        eventBus.Publish(new OnProjectileShot(this));
    }
    public void Follow(Transform transform)
    {
        targetToFollow = transform;
    }
    public void UpdateMaterialColor()
    {
        if (currSource == Source.Enemy && meshRenderer != null) // visual color clue
        {
            if (!deflectable)
            {
                // Renderer.material gives this renderer its own material instance, so recolouring
                // leaves other projectiles alone; player-side projectiles keep their current
                // colours.
                meshRenderer.material.color = RunManager.Instance.GetEffectManager().GetNonDeflectableBulletColor();
                meshRenderer.material.SetColor("_EmissionColor", RunManager.Instance.GetEffectManager().GetNonDeflectableBulletEmissive());
            }
            else
            {
                meshRenderer.material.color = RunManager.Instance.GetEffectManager().GetDeflectableBulletColor();
                meshRenderer.material.SetColor("_EmissionColor", RunManager.Instance.GetEffectManager().GetDeflectableBulletEmissive());
            }
        }
    }

    public void Destroy()
    {
        // Repeated Destroy calls run only once until OnEnable shows the mesh again.
        if (meshRoot.activeInHierarchy)
        {
            Clear();
            // The object stays active for collisionDelay seconds with no mesh, trigger or movement
            // before it is deactivated.
            Invoke(nameof(DisableProjectile), collisionDelay);
            eventBus.Publish(new OnProjectileDestroy(this));
        }
    }

    private void Clear()
    {
        isShot = false;
        SetEnableTrigger(false);
        meshRoot.SetActive(false);
        if (pierceTrail != null)
        {
            pierceTrail.SetActive(false);
        }
        if (visualTrails.Count > 0)
        {
            // Removes recorded trail points so they do not carry into the next activation.
            foreach (TrailRenderer trail in visualTrails)
            {
                trail.Clear();
            }
        }
    }

    public override void Disable()
    {
        // Unlike Destroy, this deactivates at once and publishes no destroy event.
        Clear();
        base.Disable();
    }

    private void DisableProjectile()
    {
        gameObject.SetActive(false);
    }

    private void DestroyAllBullets(DestroyAllBullets eventData)
    {
        Destroy();
    }
    public void SetInitialPierce(bool newPierce)
    {
        // Takes effect on the next OnEnable.
        initialPierce = newPierce;
    }
    public void ChangePierce(bool state, bool force = false)
    {
        // Ignored unless the projectile allows pierce changes or the caller forces it.
        if (canModifyPierce || force)
        {
            pierce = state;
            if (pierceTrail != null)
            {
                pierceTrail.SetActive(state);
            }
        }
    }
    public void SetInitialDeflectable(bool newDeflectable)
    {
        initialDeflectable = newDeflectable;
    }
    public void ChangeDeflectable(bool newDeflectable)
    {
        deflectable = newDeflectable;
        UpdateMaterialColor();
    }
    public void ChangeObstacleCollision(bool state)
    {
        collisionWithObstacles = state;
    }
    public bool IsPiercing()
    {
        return pierce;
    }
    public bool IsDeflectable()
    {
        return deflectable;
    }
    public ProjCollisionFX GetProjectileType()
    {
        return collisionFX;
    }
    public float GetSpeed()
    {
        return speed;
    }
    public void SetSpeed(float newSpeed)
    {
        speed = newSpeed;
    }
    public bool IsModifiableByDeflect()
    {
        return deflectModification == DeflectModification.Modify;
    }
    public void SetAdditionalMovementCenter(Vector3 newCenter)
    {
        foreach (ProjectileAdditionalMovement movement in movements)
        {
            // Only rotation movements use a center.
            if (movement.GetMovementType() == AdditionalMovement.Rotation)
            {
                movement.SetCenter(newCenter);
            }
        }
    }
    public void SetAdditionalMovementDuration(float newDuration)
    {
        // used for triangle formation boss
        foreach (ProjectileAdditionalMovement movement in movements)
        {
            movement.SetDuration(newDuration);
        }
    }
    public void ChangeBounceWithWalls(bool newState)
    {
        bounceWithWalls = newState;
    }
    public int GetEnemyBounces()
    {
        return currEnemyBounces;
    }
    public int GetWallBounces()
    {
        return currWallBounces;
    }
    public void ChangeBounceWithEnemies(bool newState)
    {
        bounceWithEnemies = newState;
    }
    public bool IsBouncingWithEnemies()
    {
        return bounceWithEnemies;
    }
    public bool IsBouncingWithWalls()
    {
        return bounceWithWalls;
    }
}
