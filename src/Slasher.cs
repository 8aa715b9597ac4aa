/*
 * Runs a melee character with three variants that share a three-step combo and an active skill,
 * with variant-specific extras. Start reads the shared stats and the variant stats from
 * playerData.variables, then creates and registers the damage sources each variant needs: slashes,
 * a stab and a throwable sword for Alpha, a radial slash for Gamma, pooled waves for Beta, and
 * pooled energy clones for all variants. An attack press starts an animation, whose events call
 * Attack and EndAttack. Attack picks a hitbox from currCombo, and EndAttack moves the combo
 * forward. A reset timer returns the combo to step one after a pause. Alpha also charges and
 * throws its sword through Attack-button started and canceled handlers, which are subscribed only
 * while the Game input map is active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Dorradex.Managers;

public class Slasher : PlayerBehaviour
{   
    #region Variables
    [Header("SLASHER")]
    [SerializeField] private GameObject swordSlashRightDS;
    [SerializeField] private GameObject swordSlashLeftDS;
    [SerializeField] private GameObject swordSlashRadialDS;
    [SerializeField] private GameObject swordStabDS;
    [SerializeField] private GameObject swordWaveDS;
    [SerializeField] private GameObject swordThrowDS;
    [SerializeField] private GameObject energyCloneDS;
    [SerializeField] GameObject swordMesh;
    [SerializeField] private GameObject chargeSpriteRoot;
    [SerializeField] private SpriteRenderer chargeSprite;
    [SerializeField] private ParticleSystem activeStartFX;
    [SerializeField] private ParticleSystem activeEndFX;
    //General Stats
    private AreaBehaviour slashRight;
    private AreaBehaviour slashLeft;
    private AreaBehaviour slashRadial;
    private AreaBehaviour stab;
    private SwordBehaviour sword;
    private SlasherComboState currCombo;
    /// <summary>
    /// Extra seconds after a dash ends during which an attack still counts as an after-dash attack.
    /// </summary>
    private float dashBigAttackTime = 0.5f;
    private bool holdingAttack;
    private float chargeTimer;
    /// <summary>
    /// Seconds the attack button must be held before a throw starts charging, so ordinary taps are
    /// not treated as throws.
    /// </summary>
    private float holdAttackThreshold = 0.3f;
    /// <summary>
    /// If more than this many seconds pass since the last accepted attack press, CheckResetAttack
    /// returns the combo to One.
    /// </summary>
    private float resetComboTime = 0.7f;
    private float resetTimer;
    private bool isChargingThrow;
    private float attackRange;
    private float thirdHitMult;
    //Alpha Extra Stats
    private float throwDistance;
    private float throwDamageMult;
    private float throwForwardSpeed;
    private float throwBackwardSpeed;
    private float activeDamageMult;
    private int activeHits;
    private float activeRadius;
    /// <summary>
    /// Charge time that gives the full throwDistance; both the charge sprite and the throw scale by
    /// chargeTimer / throwMaxCharge.
    /// </summary>
    private float throwMaxCharge;
    private float delayTimer;
    /// <summary>
    /// Pool id for the energy clones used by the active skill.
    /// </summary>
    private int energyCloneId;
    //Gamma Extra Stats
    private float attackAfterDashRangeMult;
    /// <summary>
    /// True only inside the window opened by Dash; an attack press copies it into attackAfterDash.
    /// </summary>
    private bool canAttackAfterDash;
    /// <summary>
    /// Captured when the attack is pressed and cleared in EndAttack, so it spans exactly one attack
    /// animation.
    /// </summary>
    private bool attackAfterDash;
    //Beta Extra Stats
    private float waveSpeed;
    private float waveVerticalDamageMult;
    private float waveAngle;
    private float waveHorizontalDamageMult;
    #endregion

    #region General Methods
    protected override void Start()
    {   
        base.Start();
        // Indices 0 to 4 are shared by all variants; LoadExtraSlasherStats reads the
        // variant-specific values from index 5 on.
        attackRange = playerData.variables[0];
        activeDamageMult = playerData.variables[1];
        activeHits = (int)playerData.variables[2];
        activeRadius = playerData.variables[3];
        thirdHitMult = playerData.variables[4];
        LoadExtraSlasherStats();

        if (charVariant == CharacterVariant.Alpha || charVariant == CharacterVariant.Gamma)
        {
            slashRight = Instantiate(swordSlashRightDS, GetParticlesRoot()).GetComponent<AreaBehaviour>();
            poolManager.AddDamageSource(slashRight.gameObject, 1, false);
            // The first slash's id becomes mainWeaponId, and the later sources for Alpha and Gamma
            // are registered with it.
            mainWeaponId = slashRight.GetId();

            slashLeft = Instantiate(swordSlashLeftDS, GetParticlesRoot()).GetComponent<AreaBehaviour>();
            poolManager.AddDamageSource(slashLeft.gameObject, 1, false, mainWeaponId);

            if (charVariant == CharacterVariant.Alpha)
            {
                stab = Instantiate(swordStabDS, GetParticlesRoot()).GetComponent<AreaBehaviour>();
                poolManager.AddDamageSource(stab.gameObject, 1, false, mainWeaponId);

                sword = Instantiate(swordThrowDS, entityRoot).GetComponent<SwordBehaviour>();
                poolManager.AddDamageSource(sword.gameObject, 1, false, mainWeaponId);
            }

            if (charVariant == CharacterVariant.Gamma)
            {
                slashRadial = Instantiate(swordSlashRadialDS, GetParticlesRoot()).GetComponent<AreaBehaviour>();
                poolManager.AddDamageSource(slashRadial.gameObject, 1, false, mainWeaponId);
            }
        }

        if (charVariant == CharacterVariant.Beta)
        {
            DamageSource wave = Instantiate(swordWaveDS, entityRoot).GetComponent<DamageSource>();
            // Beta registers six waves, because one third-hit combo can fire three waves at once.
            poolManager.AddDamageSource(wave.gameObject, 6, true);
            mainWeaponId = wave.GetId();
        }
        
        DamageSource energyClone = Instantiate(energyCloneDS, entityRoot).GetComponent<DamageSource>();
        // The id returned by AddDamageSource is kept, since the active skill draws clones from
        // this pool.
        energyCloneId = poolManager.AddDamageSource(energyClone.gameObject, 10, true);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        //Recalls the sword when swaping characters
        if (sword != null)
        {
            // Brings a thrown sword straight back and shows the hand mesh again when the character
            // is disabled.
            sword.CatchSword();
            swordMesh.SetActive(true);
        }

        // Clears the charge and combo timers, so a half-finished charge does not carry over when
        // the character comes back.
        chargeTimer = 0f;
        resetTimer = 0f;
        isChargingThrow = false;
        delayTimer = 0f;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Removes the throw handlers that OnInputMapSwitched attached to the Game map.
        inputManager.GetInputMap("Game").FindAction("Attack").started -= StartThrowSwordCharge;
        inputManager.GetInputMap("Game").FindAction("Attack").canceled -= ReleaseThrowSwordCharge;
    }

    /// <summary>
    /// Manages the timers of weapon logic
    /// </summary>
    protected override void CheckTimers()
    {
        base.CheckTimers();
        CheckResetAttack();
        
        if (charVariant == CharacterVariant.Alpha)
        {
            // Only Alpha has a sword, so the charge check runs only for Alpha.
            CheckThrowSwordCharge();
        }
    }
    #endregion

    #region Attacks
    /// <summary>
    /// Func to attack and recall the sword
    /// </summary>
    /// <param name="context"></param>
    protected override void AttemptToAttack(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            // An attack starts only with the sword in hand, no attack or deflect already running,
            // and the attack-rate timer at zero.
            if (HasSword() && basicStats.canAttack && !isAttacking && !isDeflecting && attackRateTimer <= 0f)
            {
                // An accepted press restarts the combo reset countdown.
                resetTimer = 0f;

                // The aim target must be more than 2.5 units from the fire point, otherwise no
                // attack starts and the combo does not advance.
                if ((target - firePoint.position).magnitude > 2.5)
                {
                    isAttacking = true;
                    attackAfterDash = canAttackAfterDash;

                    // Only the animation and sound are chosen here; the hitbox is activated later,
                    // when the animation event calls Attack.
                    if (currCombo == SlasherComboState.One)
                    {
                        if (charVariant == CharacterVariant.Alpha || charVariant == CharacterVariant.Gamma)
                        {
                            anim.Play("Slash Left", -1, 0f);
                            audioEntity.Play("slash");
                        }
                        if (charVariant == CharacterVariant.Beta)
                        {
                            anim.Play("Stab", -1, 0f);
                            audioEntity.Play("thurst");
                        }
                    }
                    else if (currCombo == SlasherComboState.Two)
                    {
                        if (charVariant == CharacterVariant.Alpha || charVariant == CharacterVariant.Gamma)
                        {
                            anim.Play("Slash Right", -1, 0f);
                            audioEntity.Play("slash");
                        }
                        if (charVariant == CharacterVariant.Beta)
                        {
                            anim.Play("Stab", -1, 0f);
                            audioEntity.Play("thurst");
                        }
                    }
                    else if (currCombo == SlasherComboState.Three)
                    {
                        if (charVariant == CharacterVariant.Alpha || charVariant == CharacterVariant.Gamma)
                        {
                            anim.Play("Stab", -1, 0f);
                            audioEntity.Play("thurst");
                        }
                        if (charVariant == CharacterVariant.Beta)
                        {
                            anim.Play("Slash Left", -1, 0f);
                            audioEntity.Play("slash");
                        }
                    }
                }
            }

            // Checked independently of the attack, so pressing attack while the sword is stuck in
            // place recalls it.
            if (sword != null && sword.GetState() == SwordState.Fixed)
            {
                sword.RecoverSword(throwBackwardSpeed); 
                audioEntity.Play("recallSword");
            }
        }
    }
    
    /// <summary>
    /// Func to attack depening on the types the variant, one or more hitboxes
    /// </summary>
    public override void Attack()
    {   
        // For Gamma, an after-dash attack always becomes the third combo step and uses the radial
        // slash.
        if (charVariant == CharacterVariant.Gamma)
            currCombo = attackAfterDash ? SlasherComboState.Three : currCombo;
        
        if (currCombo == SlasherComboState.One)
        {
            if (charVariant == CharacterVariant.Alpha || charVariant == CharacterVariant.Gamma)
                ActivateAttack(slashLeft);
            if (charVariant == CharacterVariant.Beta)
                ActivateAttack(poolManager.GetDamageSource(mainWeaponId));
        }
        else if (currCombo == SlasherComboState.Two)
        {
            if (charVariant == CharacterVariant.Alpha || charVariant == CharacterVariant.Gamma)
                ActivateAttack(slashRight);
            if (charVariant == CharacterVariant.Beta)
                ActivateAttack(poolManager.GetDamageSource(mainWeaponId));
        }
        else if (currCombo == SlasherComboState.Three)
        {
            if (charVariant == CharacterVariant.Alpha)
                ActivateAttack(stab);
            if (charVariant == CharacterVariant.Beta)
            {
                ActivateAttack(poolManager.GetDamageSource(mainWeaponId));

                // A normal Beta third hit fires three waves: one straight ahead and one on each
                // side at plus and minus waveAngle. An after-dash third hit fires only the centre
                // wave.
                if (currCombo == SlasherComboState.Three && !attackAfterDash)
                {
                    ActivateAttack(poolManager.GetDamageSource(mainWeaponId), -waveAngle);
                    ActivateAttack(poolManager.GetDamageSource(mainWeaponId), waveAngle);
                }
            }
            if (charVariant == CharacterVariant.Gamma)
                ActivateAttack(slashRadial);
        }
    }

    /// <summary>
    /// Func to activate the attack of the character checking mults and range attack
    /// </summary>
    /// <param name="attack"></param>
    /// <param name="angle"></param>
    private void ActivateAttack(DamageSource attack, float angle = 0f)
    {
        SetCanRotate(false);

        Vector3 direction;
        direction = target - transform.position;
        direction.y = 0f;
        // The body faces the target without the offset; only the attack's own direction is rotated
        // by the angle.
        rotationRoot.transform.rotation = Quaternion.LookRotation(direction);
        direction = Quaternion.AngleAxis(angle, Vector3.up) * direction;
        if (attack != null)
            attack.LookAt(Quaternion.LookRotation(direction));

        if (attack != null)
        {
            // Only the third combo step is multiplied by thirdHitMult; steps One and Two use the
            // plain current damage.
            float dmg = currCombo == SlasherComboState.Three ? GetCurrentDamage() * thirdHitMult : GetCurrentDamage();
            float range = attackRange;

            if (charVariant == CharacterVariant.Gamma && attackAfterDash)
                range *= attackAfterDashRangeMult;

            attack.gameObject.SetActive(true);
            attack.SetDamage(dmg);
            attack.SetSize(range);

            if (charVariant == CharacterVariant.Beta)
            {
                // Beta's main weapon comes from the wave pool and is assumed to be a
                // ProjectileBehaviour.
                ProjectileBehaviour wave = (ProjectileBehaviour)attack;
                wave.Shoot(firePoint.position, direction, waveSpeed, dmg, true);
                // The coroutine keeps adjusting this wave's damage for as long as the wave stays
                // active.
                StartCoroutine(CheckWaveDamage(wave, range, dmg, attackAfterDash));

                if (!attackAfterDash)
                    wave.transform.Rotate(0f, 0f, 90f);
            }

            eventBus.Publish<OnPlayerAttack>(new OnPlayerAttack(attack));
        }
    }

    /// <summary>
    /// Coroutine to check the wave of the beta while its active
    /// </summary>
    private IEnumerator CheckWaveDamage(ProjectileBehaviour wave, float range, float damage, bool attackAfterDash)
    {
        while(wave.gameObject.activeSelf)
        {
            float distance = Vector3.Distance(GetParticlesRoot().position, wave.GetPosition());
            // Full damage while the wave is closer than range; beyond it, the damage is scaled by
            // the horizontal multiplier for after-dash waves and by the vertical multiplier
            // otherwise.
            wave.SetDamage(distance < range ? damage : attackAfterDash ? damage * waveHorizontalDamageMult : damage * waveVerticalDamageMult);
            yield return null;
        }
    }

    /// <summary>
    /// End of the anim of the atack, remostrs to the next one
    /// </summary>
    public override void EndAttack()
    {
        isAttacking = false;
        SetCanRotate(true);
        // Moves the combo One to Two to Three, and wraps back to One after Three.
        currCombo = currCombo + 1;

        if (currCombo > SlasherComboState.Three)
            currCombo = SlasherComboState.One;

        attackAfterDash = false;
    }

    /// <summary>
    /// Func to reset the combo if past the reset time
    /// </summary>
    private void CheckResetAttack()
    {
        // resetTimer is increased and compared in the same step; AttemptToAttack sets it to zero
        // on each accepted press.
        if ((resetTimer += Time.deltaTime) > resetComboTime)
        {
            currCombo = SlasherComboState.One;
            isAttacking = false;
        }
    }
    #endregion

    #region Active
    /// <summary>
    /// Activates the active attack animation
    /// </summary>
    protected override void UseActive()
    {
        base.UseActive();
        // The coroutine receives 0.1 s between clone hits and 1 s of extra invulnerability after
        // the skill ends.
        StartCoroutine(ActiveAnimation(0.1f, 1f));
    }

    /// <summary>
    /// Coroutine animation of the active
    /// </summary>
    private IEnumerator ActiveAnimation(float hitTime, float invulnerableTime)
    {
        mesh.SetActive(false);
        canReceiveDamage = false;
        StopMovement();
        // Switching to the "None" map blocks player input during the skill; the map switch also
        // removes the throw handlers through OnInputMapSwitched.
        AppController.Instance.GetInputManager().SwitchInputMap("None", true);
        activeStartFX.Play();

        List<EnemyBehaviour> activeEnemies = WorldManager.Instance.GetWaveManager().GetClosestEnemies(transform.position, activeRadius);
        // Enemies are given no target while the player is hidden and are pointed back at the
        // player when the skill ends.
        RunManager.Instance.SetEnemyTarget(null);

        // Up to activeHits hits, each on a randomly chosen enemy from those found within
        // activeRadius. For example, 5 hits on 2 enemies can hit the same enemy several times. The
        // loop ends early once every enemy on the list is dead.
        for (int i = 0; i < activeHits && activeEnemies.Count > 0; i++)
        {
            int rnd = Random.Range(0, activeEnemies.Count);
            EnemyBehaviour enemy = activeEnemies[rnd];
            DamageSource dmgSource = poolManager.GetDamageSource(energyCloneId);

            // An empty clone pool skips the hit, but the iteration still counts and still waits.
            if (dmgSource != null)
            {
                dmgSource.gameObject.SetActive(true);
                Vector3 position = enemy.transform.position;
                position.y = 1f;
                dmgSource.SetPosition(position);
                dmgSource.SetDamage(GetCurrentDamage() * activeDamageMult);
                enemy.ReceiveDamage(dmgSource);
                audioEntity.Play("multiHit");
                
                if (enemy.GetCurrentHealth() <= 0f)
                {
                    // Dead enemies are removed from the list so later hits choose among living
                    // ones.
                    activeEnemies.RemoveAt(rnd);
                }
            }

            yield return new WaitForSeconds(hitTime);
        }

        RunManager.Instance.SetEnemyTarget(gameObject);
        activeEndFX.Play();
        mesh.SetActive(true);
        AppController.Instance.GetInputManager().SwitchInputMap("Game", true);
        eventBus.Publish<OnPlayerActiveFinished>(new OnPlayerActiveFinished());
        // Damage stays off for invulnerableTime after control returns.
        yield return new WaitForSeconds(invulnerableTime);
        canReceiveDamage = true;
    }
    #endregion

    #region Animation
    /// <summary>
    /// Override of the base to put the sword variable for animations
    /// </summary>
    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("hasSword", HasSword());
    }
    #endregion

    #region Dash
    /// <summary>
    /// Coroutine to start the dash and for usinga a span attack while the extra time to attack after dashing
    /// </summary>
    /// <returns></returns>
    protected override IEnumerator Dash()
    {
        // The base dash runs as its own coroutine, so this window is timed in parallel with it
        // rather than after it.
        StartCoroutine(base.Dash());

        if (charVariant == CharacterVariant.Beta || charVariant == CharacterVariant.Gamma)
        {
            canAttackAfterDash = true;
            // The after-dash window lasts the dash time plus dashBigAttackTime.
            yield return new WaitForSeconds(dashStats.time + dashBigAttackTime);
            canAttackAfterDash = false;
        }
    }
    #endregion

    #region Gets & Sets
    /// <summary>
    /// Gets if the player is not using the sword
    /// </summary>
    private bool HasSword()
    {
        // True for variants without a sword, or when the thrown sword is back and Idle.
        return sword == null || (sword != null && sword.GetState() == SwordState.Idle);
    }
    
    /// <summary>
    /// Gets the extra stats depending on the variant
    /// </summary>
    private void LoadExtraSlasherStats()
    {
        if (charVariant == CharacterVariant.Alpha)
        {
            throwDistance = playerData.variables[5];
            throwDamageMult = playerData.variables[6];
            throwForwardSpeed = playerData.variables[7];
            throwBackwardSpeed = playerData.variables[8];
            throwMaxCharge = playerData.variables[9];
        }
        else if (charVariant == CharacterVariant.Beta)
        {
            waveSpeed = playerData.variables[5];
            waveVerticalDamageMult = playerData.variables[6];
            waveAngle = playerData.variables[7];
            waveHorizontalDamageMult = playerData.variables[8];
        }
        else if (charVariant == CharacterVariant.Gamma)
        {
            attackAfterDashRangeMult = playerData.variables[5];
        }
    }

    /// <summary>
    /// Activate/start the throw sword charge
    /// </summary>
    /// <param name="context"></param>
    private void StartThrowSwordCharge(InputAction.CallbackContext context)
    {
        if (context.started && charVariant == CharacterVariant.Alpha)
        {
            holdingAttack = true;
        }
    }

    /// <summary>
    /// Updates the time of the charge
    /// </summary>
    private void CheckThrowSwordCharge()
    {
        // Charging builds only while the sword is in hand and the button is held.
        if (sword.GetState() == SwordState.Idle && holdingAttack)
        {
            delayTimer += Time.deltaTime;

            // Charge time starts counting only after the hold passes holdAttackThreshold.
            if (delayTimer > holdAttackThreshold)
            {
                chargeTimer += Time.deltaTime; 

                if (chargeTimer > throwMaxCharge)
                {
                    // chargeTimer is capped at throwMaxCharge, so the sprite length and throw
                    // distance never exceed throwDistance.
                    chargeTimer = throwMaxCharge;
                }

                isChargingThrow = true;
                chargeSprite.gameObject.SetActive(true);
                Vector3 direction;
                direction = target - transform.position;
                direction.y = 0f;
                chargeSpriteRoot.transform.rotation = Quaternion.LookRotation(direction);
                // The sprite length previews the throw distance. For example, with throwDistance
                // 12, throwMaxCharge 1 and chargeTimer 0.5, the size is (5, 6).
                chargeSprite.size = new Vector2(5f, throwDistance * (chargeTimer / throwMaxCharge));
            }
        }
    }

    /// <summary>
    /// Stops the charge/throws the sword
    /// </summary>
    private void ReleaseThrowSwordCharge(InputAction.CallbackContext context)
    {
        if (context.canceled)
        {
            // A release before charging began does not throw; only the state below is cleared.
            if (isChargingThrow)
            {
                sword.gameObject.SetActive(true);
                Vector3 direction;
                direction = target - transform.position;
                direction.y = 0f;
                rotationRoot.transform.rotation = Quaternion.LookRotation(direction);
                // Uses the same ratio as the charge preview, so the sword lands where the sprite
                // ended.
                float distance = throwDistance * (chargeTimer / throwMaxCharge);
                sword.Shoot(firePoint.position, direction, GetCurrentDamage() * throwDamageMult, distance, throwForwardSpeed);
                anim.Play("Throw Sword", -1, 0f);
                audioEntity.Play("throwSword");
            }

            // Every release clears the charge state, whether or not a throw happened.
            chargeSprite.gameObject.SetActive(false);
            chargeTimer = 0f;
            delayTimer = 0f;
            isChargingThrow = false;
            holdingAttack = false;
        }
    }

    /// <summary>
    /// Overie of the base to put the charge depending on the variant
    /// </summary>
    protected override void OnInputMapSwitched(OnInputMapSwitched eventData)
    {
        base.OnInputMapSwitched(eventData);

        // The throw handlers are attached only while the Game map is active and removed for every
        // other map.
        if (eventData.NewInputMap == "Game")
        {
            inputManager.GetInputMap("Game").FindAction("Attack").started += StartThrowSwordCharge;
            inputManager.GetInputMap("Game").FindAction("Attack").canceled += ReleaseThrowSwordCharge;
        }
        else
        {
            inputManager.GetInputMap("Game").FindAction("Attack").started -= StartThrowSwordCharge;
            inputManager.GetInputMap("Game").FindAction("Attack").canceled -= ReleaseThrowSwordCharge;
        }
    }

    public float GetThirdHitMult() { return thirdHitMult; }

    public void SetSwordMesh(bool state) { swordMesh.SetActive(state); }

    public SwordBehaviour GetSword() { return sword; }
    #endregion
}
