/*
 * Drives the player character: it turns input into movement, attack, deflect, dash and
 * active-skill actions, and handles damage, death, revive and spawning. Awake and Start gather
 * components and copy per-character stats from the stats manager, and Update and FixedUpdate run
 * aiming, timers, movement, rotation and step climbing each frame. Action callbacks are bound to
 * the "Game" input map only when an input-map switch to "Game" is announced, and they are unbound
 * on switches away and on destroy. The event bus links this class to collisions, dialogs,
 * cutscenes, rooms and worlds, and it receives the player's own hit, parry, dash and spawn events.
 * The shared flags isAttacking, isDeflecting, isDashing and canReceiveDamage gate which actions
 * and hits are allowed at any moment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Dorradex.Managers;
using MoreMountains.Feedbacks;

public class PlayerBehaviour : Entity
{
    [Header("CHARACTER")]
    [SerializeField] protected CharacterType charType;
    protected CharacterVariant charVariant;
    protected int mainWeaponId;
    protected PlayerData playerData;
    protected InputManager inputManager;
    protected Vector3 movement;
    protected AutoAim autoAim;
    protected PlayerVisualEffects visualEffects;
    protected PlayerAlteredStates alteredStates;
    /// <summary>
    /// The visual facing of the character; movement, attacks, deflects and dashes read or write its
    /// rotation instead of the body's transform.
    /// </summary>
    [SerializeField] protected GameObject rotationRoot;
    [SerializeField] protected Collider deflectShield;
    [SerializeField] protected GameObject dashFeedbackRoot;
    /// <summary>
    /// One feedback per dash charge; the array length is also the maximum number of dash charges,
    /// and index i stands for the i-th charge slot.
    /// </summary>
    [SerializeField] protected MMFeedbacks[] dashCharges;
    /// <summary>
    /// Seconds of immunity after a hit that asks for it; Tick hits do not ask.
    /// </summary>
    protected float hitInvincibilityTime = 1.0f;
    /// <summary>
    /// Extra seconds of immunity granted when a dash ends, on top of the immunity held during the
    /// dash itself.
    /// </summary>
    protected float dashInvincibilityTime = 0.1f;

    protected int contactDamageReduction;
    protected int dashRegenReduction;
    protected bool canUseActive;

    protected bool isAttacking;
    protected bool isDeflecting;
    protected bool isDashing;
    /// <summary>
    /// Set by the first parry of a deflect and cleared in EndDeflect, so each deflect grants at
    /// most one active charge.
    /// </summary>
    protected bool bulletDeflected;

    [SerializeField] protected DeflectStats deflectStats;
    [SerializeField] protected DashStats dashStats;
    [SerializeField] protected PlayerParticles particles;

    protected int maxActiveCharges, currActiveCharges;
    /// <summary>
    /// These count down in CheckTimers, and an action is allowed again once its timer reaches zero
    /// or below.
    /// </summary>
    protected float deflectCdTimer, dashRegenTimer, attackRateTimer;

    /// <summary>
    /// A one-time extra life, consumed the first time health reaches zero.
    /// </summary>
    protected bool revive;

    /// <summary>
    /// The single running immunity timer, kept so that a new window can stop an older one before it
    /// turns damage back on early.
    /// </summary>
    private Coroutine invencibilityCoroutine;

    protected override void Awake() {
        base.Awake();
        visualEffects = GetComponent<PlayerVisualEffects>();
        autoAim = GetComponent<AutoAim>();
        alteredStates = GetComponent<PlayerAlteredStates>();
        inputManager = AppController.Instance.GetInputManager();
        entityRoot = RunManager.Instance.GetPlayerRoot();
        // -1 is the default weapon id that subclasses may replace through GetMainWeaponId.
        mainWeaponId = -1;

        eventBus.Subscribe<OnDamageSourcePlayerCollide>(OnDamageSourcePlayerCollide);
        eventBus.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
        eventBus.Subscribe<OnDialogTriggered>(OnDialogTriggered);
        eventBus.Subscribe<OnDialogFinished>(OnDialogFinished);
        eventBus.Subscribe<OnRoomStarted>(OnRoomStarted);
        eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
        eventBus.Subscribe<OnInputMapSwitched>(OnInputMapSwitched);
        eventBus.Subscribe<OnWorldLoaded>(OnWorldLoaded);
        eventBus.Subscribe<OnWorldUnloaded>(OnWorldUnloaded);
        eventBus.Subscribe<OnCutsceneStarted>(OnCutsceneStarted);
        eventBus.Subscribe<OnPlayerEnemyCollide>(OnPlayerEnemyCollide);
        eventBus.Subscribe<OnCutsceneFinished>(OnCutsceneFinished);
    }

    protected override void Start() {
        base.Start();

        // Must run before the PlayerData lookup below, because that lookup uses id.
        SetIdBasedOnEntityType();

        rb.interpolation = RigidbodyInterpolation.Interpolate;
        // The mesh stays hidden until SpawnAnimation shows it.
        mesh.SetActive(false);
        dashStats.canDash = true;
        deflectStats.canDeflect = true;
        SetCanUseActive(true);

        playerData = AppController.Instance.GetStatsManager().GetPlayerData(id);
        // When no data exists for this id, the serialized stats are left as they are.
        if(playerData != null) {
            basicStats.maxHealth = playerData.health + AppController.Instance.GetProgressionManager().GetUnlocks().GetHealthUpgrade();
            basicStats.speed = playerData.speed;
            basicStats.damage = playerData.damage;
            basicStats.attackRate = playerData.attackCd;
            basicStats.bulletSpeed = playerData.deflectedBulletSpeed;

            deflectStats.cooldown = playerData.deflectCd;
            deflectStats.duration = playerData.deflectDuration;
            deflectStats.damage = playerData.deflectedBulletDamage;

            dashStats.regenTime = playerData.dashRegenTime;
            dashStats.time = playerData.dashTime;
            dashStats.distance = playerData.dashDistance;
            // The charge cap comes from the number of feedback slots, not from PlayerData.
            dashStats.maxCharges = dashCharges.Length;

            maxActiveCharges = playerData.activeCharges;

            // Only the health upgrade is added to maxHealth, and current health starts full.
            basicStats.currentHealth = basicStats.maxHealth;

            revive = AppController.Instance.GetProgressionManager().GetUnlocks().GetReviveHealth() > 0;
        }
        UpdateHealthBar();                 
    }

    void Update() {
        // Nothing runs while the Game map is off or while spawning. A stun blocks only movement
        // and rotation, so aiming and the timers keep running.
        if(inputManager.IsInputMapEnabled("Game") && !isSpawning) {
            UpdateTarget();
            CheckTimers();
            if(!alteredStates.IsStunned) {
                AttemptToMove(inputManager.GetInputMap("Game").FindAction("Movement").ReadValue<Vector2>().x, inputManager.GetInputMap("Game").FindAction("Movement").ReadValue<Vector2>().y);
                Rotate();
            }
        }   
    }

    protected virtual void FixedUpdate() {
        if(basicStats.canMove) {
            ApplyMovement();
            // These arguments cast three rays across a 45 degree fan, at six heights spaced 0.2
            // apart.
            if(IsMoving()) ClimbSteps(3, 45.0f, 6, 0.2f);
        }
    }

    protected virtual void OnDisable() {
        mesh.SetActive(false);
        // With the timer at zero, the first CheckTimers after the object is re-enabled refills any
        // missing dash charges at once.
        dashRegenTimer = 0.0f;
        dashFeedbackRoot.SetActive(false);
    }

    protected virtual void OnDestroy() {
        // The map is enabled around the unbinding and disabled afterwards, so the callbacks are
        // removed from the same map the bindings were added to.
        if (inputManager != null) { 
            inputManager.GetInputMap("Game").Enable();
            inputManager.GetInputMap("Game").FindAction("Attack").performed -= AttemptToAttack;
            inputManager.GetInputMap("Game").FindAction("Deflect").performed -= AttemptToDeflect;
            inputManager.GetInputMap("Game").FindAction("Dash").started -= AttemptToDash;
            inputManager.GetInputMap("Game").FindAction("Active").started -= AttemptToUseActive;
            inputManager.GetInputMap("Game").Disable();
        }

        if(eventBus != null) {
            eventBus.Unsubscribe<OnDamageSourcePlayerCollide>(OnDamageSourcePlayerCollide);
            eventBus.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
            eventBus.Unsubscribe<OnDialogTriggered>(OnDialogTriggered);
            eventBus.Unsubscribe<OnDialogFinished>(OnDialogFinished);
            eventBus.Unsubscribe<OnRoomStarted>(OnRoomStarted);
            eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
            eventBus.Unsubscribe<OnInputMapSwitched>(OnInputMapSwitched);
            eventBus.Unsubscribe<OnWorldLoaded>(OnWorldLoaded);
            eventBus.Unsubscribe<OnWorldUnloaded>(OnWorldUnloaded);
            eventBus.Unsubscribe<OnCutsceneStarted>(OnCutsceneStarted);
            eventBus.Unsubscribe<OnPlayerEnemyCollide>(OnPlayerEnemyCollide);
            eventBus.Unsubscribe<OnCutsceneFinished>(OnCutsceneFinished);
        }
    }

    private void SetIdBasedOnEntityType() {
        // For example, a charType of 2 and a charVariant of 3 give an id of 2*7+3 = 17.
        id = ((int)charType * 7) + (int)charVariant;
    }

    protected virtual void CheckTimers() {
        // A timer stops changing once it drops below zero, so it never keeps falling without
        // limit.
        if(attackRateTimer >= 0.0f) attackRateTimer -= Time.deltaTime;
        if(deflectCdTimer >= 0.0f) deflectCdTimer -= Time.deltaTime;
        UpdateDashCharges();
    }

    private void UpdateTarget() {
        if(inputManager.UsingController()) {
            // With a controller the aim position comes from the input manager; with a mouse, a ray
            // from the cursor against the "Mouse Raycast" layer gives the target point.
            target = inputManager.GetPlayerAim().GetPosition(this);
        } else {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            Physics.Raycast(ray, out hit, 100.0f, LayerMask.GetMask("Mouse Raycast"));
            target = new Vector3(hit.point.x, hit.point.y, hit.point.z);
        }
    }

    protected void AttemptToMove(float x, float z) {
        // Input is ignored while dashing, so a dash keeps the direction it started with.
        if(basicStats.canMove && !isDashing) {
            // Any nonzero stick or key input is scaled to unit length, so speed does not depend on
            // how far the stick is pushed. For example, (0.5, 0.5) becomes about (0.707, 0.707).
            if(x != 0.0f || z != 0.0f) {
                Vector2 v = new Vector2(x, z);
                Vector2 scaled = (1.0f / v.magnitude) * v;
                x = scaled.x;
                z = scaled.y;
            }

            // The camera's up and right axes map the 2D input onto the ground, and y is then
            // cleared so the player stays on the horizontal plane.
            movement = Camera.main.transform.up.normalized * z + Camera.main.transform.right.normalized * x;
            movement.y = 0.0f;
        }
    }

    protected virtual void ApplyMovement() {
        float currSpeed = isDashing ? GetDashSpeed() : GetCurrentSpeed();
        // Outside a dash a constant downward velocity of 3 keeps the body on the ground; a dash
        // moves with no vertical velocity.
        float yVel = isDashing ? 0.0f : -3.0f;
        // A dash started without any input goes the way the character faces.
        if(isDashing && !IsMoving()) movement = rotationRoot.transform.forward;

        rb.velocity = new Vector3(movement.x * currSpeed, yVel, movement.z * currSpeed);
    }

    /// <summary>
    /// Finds a step in front of the player and lifts the player onto it. At each height layer j,
    /// starting at 0.05 and rising by rayDistance, a fan of rays 1 unit long is cast along the
    /// movement direction against the Floor layer.
    /// </summary>
    protected void ClimbSteps(int numRaysX, float angleWindow, int numRaysY, float rayDistance) {
        // With the FixedUpdate values, the step is 45/2 = 22.5 degrees, so the rays point at
        // -22.5, 0 and 22.5 degrees.
        float angleStep = angleWindow / (float)(numRaysX - 1);
        float startAngle = angleWindow * -0.5f;
        Vector3 rayPos;
        bool hit = false;
        bool lastHit = false;
        for(int j = 0; j < numRaysY; j++) {
            rayPos = transform.position + new Vector3(0.0f, rayDistance * j + 0.05f, 0.0f);
            for(int i = 0; i < numRaysX; i++) {
                if(Physics.Raycast(rayPos, Quaternion.AngleAxis(startAngle + angleStep * i, Vector3.up) * movement, 1.0f, 1 << LayerMask.NameToLayer("Floor"))) {
                    hit = true;
                    break;
                }                
            }
            // A layer that hit followed by a layer that missed marks the top of a step. For
            // example, if the ray layer at 0.05 hits and the layer at 0.25 misses, the player
            // rises by 0.25. Only one lift is done per call.
            if(lastHit && !hit) {
                transform.position += Vector3.up * (rayDistance * j + 0.05f);
                return;
            }
            lastHit = hit;
            hit = false;
        }
    }

    protected virtual void Rotate() {
        if(basicStats.canRotate && IsMoving()) {
            Vector3 mDirection = movement;
            mDirection.y = 0.0f;
            // The blend factor 10*deltaTime eases the facing toward the movement direction over
            // several frames, not in a single jump.
            rotationRoot.transform.rotation = Quaternion.Lerp(rotationRoot.transform.rotation, Quaternion.LookRotation(mDirection), 10.0f * Time.deltaTime);
        }
    }

    protected virtual void AttemptToAttack(InputAction.CallbackContext context) {
        if(context.performed && basicStats.canAttack && !isAttacking && !isDeflecting && attackRateTimer <= 0.0f) {
            // When the target is within 1.5 units of the fire point, the press does nothing and no
            // attack starts.
            if((target - firePoint.position).magnitude > 1.5f) {
                isAttacking = true;
                SetCanRotate(false);

                // The facing is snapped to the target on the horizontal plane at once, and the
                // rotation stays locked until EndAttack.
                Vector3 targetDir = target - transform.position;
                targetDir.y = 0.0f;
                rotationRoot.transform.rotation = Quaternion.LookRotation(targetDir);
            }
        }        
    }

    /// <summary>
    /// Left empty here and virtual, so subclasses can do the actual attack.
    /// </summary>
    public virtual void Attack() {
    }
    /// <summary>
    /// Ends the attack state and starts the attack-rate cooldown, which CheckTimers then counts
    /// down.
    /// </summary>
    public virtual void EndAttack() {
        isAttacking = false;
        attackRateTimer = GetCurrentAttackRate();
        SetCanRotate(true);
    }

    /// <summary>
    /// Only marks the deflect and faces the target. The shield itself appears when Deflect is
    /// called.
    /// </summary>
    protected virtual void AttemptToDeflect(InputAction.CallbackContext context) {
        if (context.performed && deflectStats.canDeflect && !isAttacking && !isDeflecting && deflectCdTimer <= 0.0f) {
            isDeflecting = true;
            SetCanRotate(false);

            Vector3 targetDir = target - transform.position;
            targetDir.y = 0.0f;
            rotationRoot.transform.rotation = Quaternion.LookRotation(targetDir);
        }
    }

    public void Deflect() {
        StartCoroutine(DeflectCoroutine());
    }

    /// <summary>
    /// The shield is shown and aligned with the facing for deflectStats.duration, and rotation is
    /// unlocked after that. isDeflecting and the cooldown are handled apart from this, in
    /// EndDeflect.
    /// </summary>
    protected virtual IEnumerator DeflectCoroutine() {
        deflectShield.gameObject.SetActive(true);
        deflectShield.transform.rotation = rotationRoot.transform.rotation;
        particles.deflect.Play();
        particles.deflect.transform.rotation = rotationRoot.transform.rotation;
        audioEntity.Play("deflect");
        eventBus.Publish<OnPlayerDeflect>(new OnPlayerDeflect());

        yield return new WaitForSeconds(deflectStats.duration);
        deflectShield.gameObject.SetActive(false);
        SetCanRotate(true);
    }

    public virtual void EndDeflect() {
        isDeflecting = false;
        // The cooldown starts only when the deflect ends, not when it begins.
        deflectCdTimer = deflectStats.cooldown;
        bulletDeflected = false;
    }

    /// <summary>
    /// Runs each frame from CheckTimers. While any charge is missing, the timer counts down, and on
    /// expiry all missing charges come back together.
    /// </summary>
    private void UpdateDashCharges() {
        if (dashStats.currCharges < dashStats.maxCharges) {
            dashRegenTimer -= Time.deltaTime;
            if (dashRegenTimer <= 0.0f) {
                // Asking for the full array length is clamped in IncreaseDashCharge to the missing
                // count. For example, with 3 slots and 1 charge, 2 charges are added and slots 1
                // and 2 play their feedback.
                IncreaseDashCharge(dashCharges.Length);
                dashRegenTimer = dashStats.regenTime;
            }
        }
    }

    /// <summary>
    /// Adds charges, capped at the number of slots. The feedback of each newly filled slot is
    /// played, starting from the first empty slot.
    /// </summary>
    public void IncreaseDashCharge(int charges) {
        if (dashStats.currCharges + charges > dashCharges.Length) charges = dashCharges.Length - dashStats.currCharges;
        for(int i = dashStats.currCharges;  i < dashStats.currCharges + charges; i++) {
            dashCharges[i].PlayFeedbacks();
        }
        dashStats.currCharges += charges;
    }

    private void AttemptToDash(InputAction.CallbackContext context) {
        if (context.started && basicStats.canMove && dashStats.canDash && !isDashing && dashStats.currCharges > 0) {
            // The count is decremented first, so the index then points at the slot of the charge
            // just spent.
            dashStats.currCharges--;
            dashCharges[dashStats.currCharges].PlayFeedbacks();
            StartCoroutine(Dash());           
        }
    }

    /// <summary>
    /// The charge is already spent by AttemptToDash. While isDashing is set, ApplyMovement uses the
    /// dash speed and AttemptToMove ignores input. When the dash ends, the regen timer restarts at
    /// the reduced regen time, so every dash delays the refill.
    /// </summary>
    protected virtual IEnumerator Dash() {
        isDashing = true;
        // The player is immune for the whole dash; a running hit window is stopped so it cannot
        // turn damage back on mid-dash. When it ends, ApplyInvencibility grants a short extra
        // window, and that window's coroutine is what turns damage back on.
        if (invencibilityCoroutine != null) StopCoroutine(invencibilityCoroutine);
        canReceiveDamage = false;
        eventBus.Publish<OnPlayerDash>(new OnPlayerDash());
        audioEntity.Play("dash");
        particles.dashForward.Play(true);
        particles.dashForward.transform.rotation = rotationRoot.transform.rotation;
        yield return new WaitForSeconds(dashStats.time);
        isDashing = false;
        dashRegenTimer = GetCurrentDashRegen();
        ApplyInvencibility(dashInvincibilityTime);
        eventBus.Publish<OnPlayerDashFinished>(new OnPlayerDashFinished());
    }

    protected virtual void AttemptToUseActive(InputAction.CallbackContext context) {
        // The active skill can be used only with a full bar; UseActive then empties it.
        if(context.started && canUseActive && currActiveCharges >= maxActiveCharges) {
            UseActive();
        }
    }

    protected virtual void UseActive() {
        currActiveCharges = 0;
        UpdateActiveSkillUI();
        audioEntity.Play("activeSkill");
        eventBus.Publish<OnPlayerActiveUsed>(new OnPlayerActiveUsed());
    }

    public virtual void IncreaseActiveCharges(int charges) {
        // Charges are added only while the bar is below full. The ready effects play only when the
        // count lands exactly on the maximum.
        if (canUseActive && currActiveCharges < maxActiveCharges) {
            currActiveCharges += charges;
            UpdateActiveSkillUI();
            if (currActiveCharges == maxActiveCharges) {
                particles.activeReady.Play();
                audioEntity.Play("aSkillReady");
                eventBus.Publish<OnPlayerActiveReach>(new OnPlayerActiveReach());
            }
        }
    }

    public void IncreaseAllActiveCharges() {
        // Reset to zero first, so that adding the maximum lands exactly on it and the ready
        // effects fire even when the bar was partly filled.
        currActiveCharges = 0;
        IncreaseActiveCharges(maxActiveCharges);
    }

    public void ReceiveDamage(DamageSource damageSource) {
        // Damage is skipped while immune. Tick hits still hurt, but they do not start an immunity
        // window.
        if(canReceiveDamage) Ouch(damageSource, damageSource.GetDamage(), damageSource.GetHitType() != HitType.Tick);
    }

    public void ForceReceiveDamage(float damageReceived, bool trueDamage) {
        // True damage ignores immunity. Forced hits always start an immunity window and use the
        // run's forced damage source.
        if (canReceiveDamage || trueDamage) Ouch(RunManager.Instance.GetForcedDS(), damageReceived, true);
    }

    /// <summary>
    /// Applies a hit. Zero or negative damage returns at once, before any hit effect plays. God
    /// mode or a dead player gets the hit effect and sound but loses no health.
    /// </summary>
    private void Ouch(DamageSource damageSource, float damageReceived, bool applyInvencibility) {
        if (damageReceived <= 0.0f) {
            return;
        }       

        visualEffects.ActivateHitEffect();
        audioEntity.Play("hit");

        if(!godMode && basicStats.currentHealth > 0.0f) {

            // An active force field absorbs the whole hit and is consumed by it.
            if(!alteredStates.HasForceField) {

                // damageReduction is a percentage and the result is truncated. For example, 25
                // damage with 30% reduction gives 17.5, which becomes 17.
                damageReceived -= damageReceived * damageReduction * 0.01f;
                damageReceived = (float)System.Math.Truncate(damageReceived);
                basicStats.currentHealth -= (int)damageReceived;
                if(basicStats.currentHealth < 0.0f) basicStats.currentHealth = 0.0f;
                UpdateHealthBar();
                if (damageSource != null) UnityEngine.Debug.Log(damageSource.name + damageReceived.ToString() + applyInvencibility.ToString() + canReceiveDamage.ToString());
                else UnityEngine.Debug.Log(damageReceived.ToString() + applyInvencibility.ToString() + canReceiveDamage.ToString());
                eventBus.Publish<OnPlayerHit>(new OnPlayerHit(this, damageSource));
                // The new window replaces any running one through ApplyInvencibility.
                if (applyInvencibility) ApplyInvencibility(hitInvincibilityTime);

                if (basicStats.currentHealth <= 0.0f) {
                    // The revive is consumed first and the health bar redrawn so the revive icon
                    // is cleared, and then health is restored by the unlock's revive amount.
                    if (revive) {
                        revive = false;
                        UpdateHealthBar();
                        Heal(AppController.Instance.GetProgressionManager().GetUnlocks().GetReviveHealth(), true);
                    } else PlayerDeath(damageSource);
                }
            } else {
                alteredStates.RemoveForceField();
            }
        }
    }

    /// <summary>
    /// Only one window runs at a time, and starting a new one restarts the full duration.
    /// </summary>
    private void ApplyInvencibility(float time) {
        if (invencibilityCoroutine != null) StopCoroutine(invencibilityCoroutine);
        invencibilityCoroutine = StartCoroutine(CheckInvecibility(time));
    }

    private IEnumerator CheckInvecibility(float time) {
        canReceiveDamage = false;
        yield return new WaitForSeconds(time);
        canReceiveDamage = true;
    }

    public void ForceKillPlayer() {
        basicStats.currentHealth = 0.0f;
        UpdateHealthBar();
        PlayerDeath(RunManager.Instance.GetForcedDS());
    }

    protected virtual void PlayerDeath(DamageSource damageSource) {
        SetCanMove(false);
        StopMovement();
        canReceiveDamage = false;
        anim.SetTrigger("playerDead");
        // This also stops the dash, deflect and immunity coroutines, so none of them changes state
        // after death.
        StopAllCoroutines();
        deflectShield.gameObject.SetActive(false);
        particles.death.Play();
        audioEntity.Play("die");
        visualEffects.BlackScreen();
        visualEffects.SetPlayerDissolveEffect(false);
        visualEffects.ActivatePlayerDissolveEffect(0.5f);
        RunManager.Instance.FinishRun(true, damageSource);
    }

    public virtual void Spawn() {
        // A guard against starting a second spawn while one is running.
        if(!isSpawning) {
            gameObject.SetActive(true);
            StartCoroutine(SpawnAnimation(0.5f, 0.2f));
        }
    }

    protected IEnumerator SpawnAnimation(float delayStartSpawn, float delayActivateMesh) {
        isSpawning = true;
        // The player receives its own cutscene event, which stops movement and blocks damage until
        // EndSpawn. isSpawning also keeps Update idle until then.
        eventBus.Publish<OnCutsceneStarted>(new OnCutsceneStarted());
        yield return new WaitForSeconds(delayStartSpawn);
        particles.spawn.Play();
        audioEntity.Play("spawn");
        yield return new WaitForSeconds(delayActivateMesh);
        mesh.SetActive(true);
        anim.Play("Spawn");
        yield return new WaitForSeconds(0.2f);
        RunManager.Instance.GetEffectManager().StartShockWave(transform.position);
    }

    /// <summary>
    /// Ends the spawn state started by SpawnAnimation. Damage is allowed again, the dash charge
    /// display is shown, and the cutscene-finished event is sent.
    /// </summary>
    public virtual void EndSpawn() {
        canReceiveDamage = true;
        dashFeedbackRoot.SetActive(true);
        isSpawning = false;
        eventBus.Publish<OnCutsceneFinished>(new OnCutsceneFinished());
        eventBus.Publish<OnPlayerSpawn>(new OnPlayerSpawn(this));
    }

    protected override void UpdateAnimatorValues() {
        base.UpdateAnimatorValues();

        anim.SetBool("isAttacking", isAttacking);
        anim.SetBool("isDeflecting", isDeflecting);
        anim.SetBool("isDashing", isDashing);
        anim.SetBool("isMoving", IsMoving());
    }

    public override void Heal(float healthToAdd, bool revived = false) {
        base.Heal(healthToAdd, revived);
        eventBus.Publish<OnPlayerHeal>(new OnPlayerHeal(GetCurrentHealth(), revived));
    }

    protected void ParryFeedback(DamageSource ds) {
        // Only the first parry of each deflect adds an active charge. Later parries still play the
        // sound and send the event.
        if (!bulletDeflected) IncreaseActiveCharges(1);
        bulletDeflected = true;
        audioEntity.Play("deflectBullet");
        eventBus.Publish<OnPlayerParry>(new OnPlayerParry(ds));
    }

    protected virtual void OnPlayerEnemyCollide(OnPlayerEnemyCollide eventData) {
        float dmgToTake = eventData.Damage;
        // contactDamageReduction is a percentage. For example, 40 damage with 25% gives 30, and
        // Ouch then applies damageReduction to that value as well.
        if (eventData.ApplyReduction) dmgToTake -= (eventData.Damage * contactDamageReduction / 100.0f);
        ForceReceiveDamage(dmgToTake, false);        
    }

    protected virtual void OnDamageSourcePlayerCollide(OnDamageSourcePlayerCollide eventData) {
        DamageSource ds = eventData.DamageSource;
        // Only hits on this player's own hitbox from enemy-owned sources count, so projectiles
        // already deflected and turned to the Player source are ignored here.
        if(eventData.PlayerHitbox == hitBox && ds.GetSource() == Source.Enemy) {
            // A non-piercing enemy projectile is destroyed only when it would actually hurt: the
            // player is not dashing, can take damage, and the damage is above zero. Otherwise it
            // stays alive, and ReceiveDamage still runs but does nothing during immunity.
            if (!isDashing && canReceiveDamage && ds.GetDamage() > 0.0f && ds.GetDamageType() == DamageType.Projectile) {
                ProjectileBehaviour pb = (ProjectileBehaviour)ds;
                if (!pb.IsPiercing()) pb.Destroy();
            }
            ReceiveDamage(ds);
        }
    }

    protected virtual void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData) {
        DamageSource ds = eventData.DamageSource;
        // Only projectiles that touch this player's own shield collider are handled.
        if (eventData.DeflectorCollider == deflectShield && ds.GetDamageType() == DamageType.Projectile) {
            if (ds.GetSource() == Source.Enemy ||  ds.GetSource() == Source.NotDefined) {
                ProjectileBehaviour pb = (ProjectileBehaviour)ds;
                if (pb.IsDeflectable()) {
                    Vector3 dirA = target - transform.position;
                    Vector3 dirB = pb.GetPosition() - transform.position;
                    Vector3 closestDir = dirA;
                    // The aim points from the player to the target. When the target lies farther
                    // from the player than the projectile does, the aim is taken from the
                    // projectile to the target instead, so the shot leaves from where the
                    // projectile is.
                    if (dirA.magnitude > dirB.magnitude) closestDir = target - pb.GetPosition();
                    Vector3 autoAimDirection = autoAim.GetAutoAimDirection(pb.transform.position, closestDir, 20, 30.0f, 20.0f);
                    autoAimDirection.y = 0.0f;
                    // Projectiles that the deflect may change use the player's deflect damage; all
                    // others keep their own damage.
                    float damage = pb.IsModifiableByDeflect() ? GetCurrentDeflectDamage() : pb.GetDamage();
                    if (ds.GetSource() == Source.Enemy) pb.EnemyProjDeflectedByPlayer = true;
                    // Changing the source to Player keeps the returned shot from hitting the
                    // player and lets it hit enemies.
                    pb.ChangeSource(Source.Player);
                    pb.Shoot(pb.transform.position, autoAimDirection, GetCurrentBulletSpeed(), damage, true);
                    ParryFeedback(pb);
                }
            }
        }
    }

    private void OnDialogTriggered(OnDialogTriggered eventData) {
        StopMovement();
        canReceiveDamage = false;
    }

    private void OnDialogFinished(OnDialogFinished eventData) {
        canReceiveDamage = true;
    }

    protected virtual void OnInputMapSwitched(OnInputMapSwitched eventData) {
        // The Game map is enabled in both branches before its actions are looked up.
        inputManager.GetInputMap("Game").Enable();
        if (eventData.NewInputMap == "Game") {
            inputManager.GetInputMap("Game").FindAction("Attack").performed += AttemptToAttack;
            inputManager.GetInputMap("Game").FindAction("Deflect").performed += AttemptToDeflect;
            inputManager.GetInputMap("Game").FindAction("Dash").started += AttemptToDash;
            inputManager.GetInputMap("Game").FindAction("Active").started += AttemptToUseActive;
        } else {
            inputManager.GetInputMap("Game").FindAction("Attack").performed -= AttemptToAttack;
            inputManager.GetInputMap("Game").FindAction("Deflect").performed -= AttemptToDeflect;
            inputManager.GetInputMap("Game").FindAction("Dash").started -= AttemptToDash;
            inputManager.GetInputMap("Game").FindAction("Active").started -= AttemptToUseActive;
        }
    }

    private void OnRoomStarted(OnRoomStarted eventData) {
        // The first room of the run does not call EnterRoomWithPet.
        if(!eventData.FirstRoom) RunManager.Instance.EnterRoomWithPet();
    }

    private void OnWorldLoaded(OnWorldLoaded eventData) {
        // With no world loaded, the player is moved to the origin before spawning.
        if (eventData.WorldLoaded == Dorradex.Managers.World.NO_WORLD) transform.position = Vector3.zero;
        Spawn();
    }

    private void OnRoomUnloaded(OnRoomUnloaded eventData) {
        gameObject.SetActive(false);
    }

    private void OnWorldUnloaded(OnWorldUnloaded eventData) {
        gameObject.SetActive(false);
    }

    private void OnCutsceneStarted(OnCutsceneStarted eventData) {
        StopMovement();
        canReceiveDamage = false;
    }

    private void OnCutsceneFinished(OnCutsceneFinished eventData) {
        canReceiveDamage = true;
    }

    public void SetCanDeflect(bool newState) {
        deflectStats.canDeflect = newState;
    }

    public void SetCanDash(bool newState) {
        dashStats.canDash = newState;
    }

    public void SetCanUseActive(bool newState) {
        canUseActive = newState;
        // Turning the active skill off also empties its bar and stops its particle effect.
        if(!newState) {
            currActiveCharges = 0;
            UpdateActiveSkillUI();
            RunManager.Instance.GetParticleManager().StopPlayerActiveParticle();
        }
    }

    public override void StopMovement() {
        base.StopMovement();
        rb.velocity = Vector3.zero;
        movement = Vector3.zero;
        // This clears the dash state at once; a Dash coroutine that is still running still
        // finishes its own steps afterwards.
        isDashing = false;
    }

    public float GetDashSpeed() {
        // Dash distance is scaled by the speed increment percentage and spread over the dash time.
        // For example, distance 5, increment 20 and time 0.25 give 6/0.25 = 24.
        return (dashStats.distance + dashStats.distance * basicStats.speedIncrement * 0.01f) / dashStats.time;
    }

    public override void UpdateHealthBar() {
        RunManager.Instance.GetUIManager().GetHudUI().UpdateHealthBar(basicStats.currentHealth, basicStats.maxHealth);
        RunManager.Instance.GetUIManager().GetHudUI().UpdateReviveIcon(revive);
    }

    public void UpdateActiveSkillUI() {
        RunManager.Instance.GetUIManager().GetHudUI().UpdateActiveSkillBar(currActiveCharges, maxActiveCharges);
    }

    public Transform GetRotationRoot() { 
        return rotationRoot.transform; 
    }

    public Collider GetDeflectingCollider() { 
        return deflectShield; 
    }

    public PlayerVisualEffects GetVisualEffects() { 
        return visualEffects; 
    }

    public PlayerAlteredStates GetAlteredStates() { 
        return alteredStates; 
    }

    public Vector3 GetMovement() { 
        return movement; 
    }
    public bool IsMoving() { 
        return movement != Vector3.zero; 
    }
    public CharacterType GetCharacterType() {
        return charType;
    }
    public DeflectStats GetDeflectStats() {
        return deflectStats;
    }
    public PlayerParticles GetParticles() {
        return particles;
    }
    public bool IsActiveCharged() {
        return currActiveCharges >= maxActiveCharges;
    }
    public void SetCanReceiveDamage(bool newState) {
        canReceiveDamage = newState;
    }
    public GameObject GetDashFeedbackRoot() {
        return dashFeedbackRoot;
    }
    public void AddDeflectDamageIncrement(float percent) {
        deflectStats.damageIncrement += percent;
    }
    public void AddHealthIncrement(float value) {
        // The value is truncated, and both current and maximum health rise by it. For example,
        // 12.7 adds 12 to each.
        value = (float)System.Math.Truncate(value);
        basicStats.currentHealth += value;
        basicStats.maxHealth += value;
        UpdateHealthBar();
    }
    public float GetCurrentDeflectDamage() {
        // damageIncrement is a percentage. For example, damage 10 with an increment of 50 gives
        // 15.
        return deflectStats.damage + deflectStats.damage * deflectStats.damageIncrement * 0.01f;
    }
    public virtual int GetMainWeaponId() {
        return mainWeaponId;
    }
    public void SetContactDamageReduction(int percent) {
        contactDamageReduction = percent;
    }
    public int GetContactDamageReduction() {
        return contactDamageReduction;
    }
    public float GetCurrentDashRegen() {
        // regenTimeReduction is a percentage taken off the regen time. For example, 2.0 seconds
        // with 25 gives 1.5.
        return dashStats.regenTime - dashStats.regenTime * dashStats.regenTimeReduction * 0.01f;
    }
    public void SetDashRegenReduction(int percent) {
        dashStats.regenTimeReduction = percent;
    }
    public CharacterVariant GetVariant() {
        return charVariant;
    }
    public void SetVariant(CharacterVariant variant) {
        charVariant = variant;
    }
}
