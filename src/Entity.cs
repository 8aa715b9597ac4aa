/*
 * Base component for in-game characters. In Awake it gathers shared services and any optional
 * components, and it holds the BasicStats record that movement, attack and health checks read and
 * write. Stat boosts are stored as whole-number percentages and applied only when the GetCurrent
 * values are computed, so repeated boosts add up rather than compound. Subclasses hook in through
 * the virtual Start, UpdateAnimatorValues, UpdateHealthBar, Heal and StopMovement.
 */
using Dorradex.Managers;
using UnityEngine;

public class Entity : MonoBehaviour
{
    protected Transform entityRoot;
    protected IEventBus eventBus;
    protected PoolManager poolManager;
    protected AudioEntity audioEntity;
    protected Rigidbody rb;
    protected Animator anim;
    protected Vector3 target;
    protected bool isSpawning;
    /// <summary>
    /// Running total of the percentages passed to AddReductionDamage, kept protected for
    /// subclasses.
    /// </summary>
    protected int damageReduction;
    protected bool canReceiveDamage;

    [Header("ENTITY")]
    [SerializeField] protected bool godMode;
    [SerializeField] protected int id;
    [SerializeField] protected GameObject mesh;
    [SerializeField] protected Collider hitBox;
    [SerializeField] protected Transform firePoint;
    [SerializeField] protected Transform particlesRoot;
    [SerializeField] protected BasicStats basicStats;

    protected virtual void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();
        poolManager = RunManager.Instance.GetPoolManager();

        // Audio and Rigidbody are optional and stay null when absent; StopMovement uses rb
        // directly, so it needs a Rigidbody on this object.
        if (TryGetComponent(out AudioEntity audio))
        {
            audioEntity = audio;
            audioEntity.InitializeEntityAudioPackage();
        }

        if (TryGetComponent(out Rigidbody body))
        {
            rb = body;
        }

        // The Animator is looked up on the mesh object, not on this one, so mesh must be assigned
        // in the inspector.
        if (mesh.TryGetComponent(out Animator animator))
        {
            anim = animator;
        }

        // Every entity starts able to take damage, move, rotate and attack; other code toggles
        // these flags through the setters below.
        canReceiveDamage = true;
        basicStats.canRotate = true;
        basicStats.canMove = true;
        basicStats.canAttack = true;
    }

    protected virtual void Start()
    {
    }

    protected virtual void LateUpdate()
    {
        // Skips entities without an Animator and those whose mesh object is hidden.
        if (anim != null && anim.gameObject.activeSelf)
        {
            UpdateAnimatorValues();
        }
    }

    public virtual void StopMovement()
    {
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
    }

    public void DisableEntity()
    {
        // Pending Invoke calls and coroutines are cancelled before deactivation, so nothing
        // scheduled for this entity runs after it is switched off.
        CancelInvoke();
        StopAllCoroutines();
        gameObject.SetActive(false);
    }

    protected virtual void UpdateAnimatorValues()
    {
    }

    public virtual void UpdateHealthBar()
    {
    }

    public virtual void Heal(float healthToAdd, bool revived = false)
    {
        // Healing is truncated toward zero and capped at the missing health: with max 100, current
        // 95 and healthToAdd 12.7, the amount becomes 12, the gap is 5, and current ends at
        // exactly 100.
        healthToAdd = (float)System.Math.Truncate(healthToAdd);
        float missingHealth = basicStats.maxHealth - basicStats.currentHealth;
        basicStats.currentHealth += Mathf.Min(healthToAdd, missingHealth);
        UpdateHealthBar();
    }

    /// <summary>
    /// Increments add linearly: two calls with 10 give 20 percent, which the matching GetCurrent
    /// method applies to the base value.
    /// </summary>
    public void AddAttackRateIncrement(int percent)
    {
        basicStats.attackRateIncrement += percent;
    }

    public void AddSpeedIncrement(int percent)
    {
        basicStats.speedIncrement += percent;
    }

    public void AddBulletSpeedIncrement(int percent)
    {
        basicStats.bulletSpeedIncrement += percent;
    }

    public void AddDamageIncrement(int percent)
    {
        basicStats.damageIncrement += percent;
    }

    public void AddReductionDamage(int percent)
    {
        damageReduction += percent;
    }

    public bool GetGodMode()
    {
        return godMode;
    }

    public void SetGodMode(bool state)
    {
        godMode = state;
    }

    public bool CanReceiveDamage()
    {
        return canReceiveDamage;
    }

    public virtual Vector3 GetPosition()
    {
        return transform.position;
    }

    public void SetPosition(Vector3 newPosition)
    {
        transform.position = newPosition;
    }

    public Vector3 GetTarget()
    {
        return target;
    }

    public void SetTarget(Vector3 newTarget)
    {
        target = newTarget;
    }

    public Collider GetHitBox()
    {
        return hitBox;
    }

    public GameObject GetMesh()
    {
        return mesh;
    }

    public Animator GetAnimator()
    {
        return anim;
    }

    public Transform GetParticlesRoot()
    {
        return particlesRoot;
    }

    public Transform GetFirePoint()
    {
        return firePoint;
    }

    public Rigidbody GetRigidbody()
    {
        return rb;
    }

    public BasicStats GetBasicStats()
    {
        return basicStats;
    }

    public AudioEntity GetAudioEntity()
    {
        return audioEntity;
    }

    public bool IsSpawning()
    {
        return isSpawning;
    }

    public void SetSpawning(bool newValue)
    {
        isSpawning = newValue;
    }

    public bool CanMove()
    {
        return basicStats.canMove;
    }

    public void SetCanMove(bool canMove)
    {
        basicStats.canMove = canMove;
    }

    public void SetCanRotate(bool canRotate)
    {
        basicStats.canRotate = canRotate;
    }

    public bool CanAttack()
    {
        return basicStats.canAttack;
    }

    public void SetCanAttack(bool newState)
    {
        basicStats.canAttack = newState;
    }

    public float GetMaxHealth()
    {
        return basicStats.maxHealth;
    }

    public void SetMaxHealth(float newHealth)
    {
        // Neither setter clamps current health against max health; both refresh the health bar.
        basicStats.maxHealth = newHealth;
        UpdateHealthBar();
    }

    public float GetCurrentHealth()
    {
        return basicStats.currentHealth;
    }

    public void SetCurrentHealth(float newHealth)
    {
        basicStats.currentHealth = newHealth;
        UpdateHealthBar();
    }

    public float GetCurrentSpeed()
    {
        // Speed rises by speedIncrement percent of its base value: speed 5 with an increment of 20
        // gives 5 + 5 × 20 × 0.01 = 6. Damage and bullet speed below follow the same formula.
        return basicStats.speed + basicStats.speed * basicStats.speedIncrement * 0.01f;
    }

    public float GetCurrentDamage()
    {
        return basicStats.damage + basicStats.damage * basicStats.damageIncrement * 0.01f;
    }

    public float GetCurrentBulletSpeed()
    {
        return basicStats.bulletSpeed + basicStats.bulletSpeed * basicStats.bulletSpeedIncrement * 0.01f;
    }

    public float GetCurrentAttackRate()
    {
        // Here the increment is subtracted rather than added: an attack rate of 1.0 with 25
        // percent gives 0.75, and an increment of 100 gives 0.
        return basicStats.attackRate - basicStats.attackRate * basicStats.attackRateIncrement * 0.01f;
    }
}
