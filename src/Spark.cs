/*
 * Implements the Spark player character, who fights with magic orbs: a ring of orbs circles the
 * player, a parry on the orb shield fires a pooled orb toward the target, and Attack brings fired
 * orbs back, with Beta also blowing them up. Start reads all tuning from playerData.variables,
 * pools the orb and explosion prefabs and builds the first ring, which SetRotatingMagicOrbs
 * rebuilds whenever its size or state changes. The timed active widens and speeds up the ring and
 * gives it damage until DisableActive, while CheckTimers eases the orbs toward the target radius
 * each tick.
 */
using Dorradex.Managers;
using System.Collections.Generic;
using UnityEngine;

public class Spark : PlayerBehaviour
{
    /// <summary>
    /// Orbs that have been fired and are still out; filled on parry and emptied by CatchMagic and
    /// OnDisable.
    /// </summary>
    private List<MagicOrbBehaviour> activeMagicOrbs;
    /// <summary>
    /// Orbs parented to rotatingRoot and circling the player; SetRotatingMagicOrbs replaces them
    /// instead of reusing them.
    /// </summary>
    private List<MagicOrbBehaviour> rotatingMagicOrbs;
    private MagicOrbStats magicOrbStats;
    private int initRotateMagic;
    private int maxRotateMagic;
    private float rotateDistance;
    private float rotateSpeed;
    private float activeDuration;
    private float activeRotateDistance;
    private float activeRotateSpeed;
    private float activeDamageMult;
    private float explosionDamageInc;
    private float explosionSize;
    private float minDmg;
    private bool activeEnabled;
    private bool changingRadius;
    private float newRadius;
    /// <summary>
    /// Ring size used for rebuilds; starts at initRotateMagic, grows on Alpha hits and resets when
    /// the active ends.
    /// </summary>
    private int currRotateMagic;
    private int explosionId;
    [Header("SPARK")]

    [SerializeField] private GameObject magicOrbDS;
    [SerializeField] private GameObject magicOrbExplosionDS;
    [SerializeField] private CurveRotation rotatingRoot;
    [SerializeField] private Collider orbDeflectShield;
    [SerializeField] private ParticleSystem recallOrbsPS;
    [SerializeField] private ParticleSystem sparkOrbitPS;

    protected override void Awake()
    {
        base.Awake();

        activeMagicOrbs = new List<MagicOrbBehaviour>();
        rotatingMagicOrbs = new List<MagicOrbBehaviour>();
    }

    protected override void Start()
    {
        base.Start();

        //load spark stats
        //magic orb stats
        magicOrbStats.size = playerData.variables[0];
        magicOrbStats.travelDistance = playerData.variables[1];
        magicOrbStats.forwardSpeed = playerData.variables[2];
        magicOrbStats.backwardSpeed = playerData.variables[3];

        // Indices 4 and 5 hold counts stored as floats and are truncated to int.
        initRotateMagic = (int)playerData.variables[4];
        maxRotateMagic = (int)playerData.variables[5];
        rotateDistance = playerData.variables[6];
        rotateSpeed = playerData.variables[7];
        activeDuration = playerData.variables[8];
        activeRotateDistance = playerData.variables[9];
        activeDamageMult = playerData.variables[10];
        activeRotateSpeed = playerData.variables[11];

        //Extra stats for charVariant
        LoadExtraSparkStats();

        //Preparing magic orb
        DamageSource magicOrb = Instantiate(magicOrbDS, entityRoot).GetComponent<DamageSource>();
        magicOrb.SetSize(magicOrbStats.size);

        // Pools maxRotateMagic copies; the id kept in mainWeaponId is what parries draw fired orbs
        // from.
        poolManager.AddDamageSource(magicOrb.gameObject, maxRotateMagic);
        mainWeaponId = magicOrb.GetId();

        //Preparing magic orb explosion
        magicOrb = Instantiate(magicOrbExplosionDS, entityRoot).GetComponent<DamageSource>();
        magicOrb.SetSize(explosionSize);

        poolManager.AddDamageSource(magicOrb.gameObject, maxRotateMagic);
        explosionId = magicOrb.GetId();

        //Preparing rotating orbs
        rotatingRoot.SetSpeed(rotateSpeed);
        // Moved out from under the player into entityRoot, so LateUpdate copies the player's
        // position onto it each frame while it keeps its own spin.
        rotatingRoot.transform.SetParent(entityRoot);
        currRotateMagic = initRotateMagic;
        // Radius zero on the first build puts every orb at the centre until EndSpawn shows them
        // and ChangeMagicRadius eases them outward.
        SetRotatingMagicOrbs(initRotateMagic, false, true);

        //Suscribes to event
        eventBus.Subscribe<OnEnemyHit>(OnEnemyHit);
    }
    protected override void LateUpdate()
    {
        base.LateUpdate();

        rotatingRoot.transform.position = particlesRoot.position;
    }

    private void OnEnable()
    {
        // Skipped during spawn, so the orbs stay hidden until EndSpawn.
        if (!isSpawning)
        {
            //when the game is resumed
            for (int i = 0; i < rotatingMagicOrbs.Count; i++)
            {
                rotatingMagicOrbs[i].gameObject.SetActive(true);
            }
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        //disables active orbs
        for (int i = 0; i < rotatingMagicOrbs.Count; i++)
        {
            rotatingMagicOrbs[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < activeMagicOrbs.Count; i++)
        {
            activeMagicOrbs[i].Disable();
        }
        // Fired orbs are disabled and forgotten, while ring orbs are only hidden.
        activeMagicOrbs.Clear();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        //Unsuscribes to events
        eventBus.Unsubscribe<OnEnemyHit>(OnEnemyHit);
    }

    public void SetRotatingMagicOrbs(int num, bool activateOrbs, bool initRadius = false)
    {
        //disables current rotating orbs
        List<bool> rotatingOrbsEnabled = new List<bool>();
        // Start radius is zero for the first build, otherwise the current target radius, so a
        // rebuild does not pull the orbs back to the centre.
        float radius = initRadius ? 0 : (activeEnabled ? activeRotateDistance : rotateDistance);
        for (int i = 0; i < rotatingMagicOrbs.Count; i++)
        {
            rotatingOrbsEnabled.Add(rotatingMagicOrbs[i].gameObject.activeInHierarchy);
            // Each old orb's enabled state is recorded by index before it is destroyed.
            Destroy(rotatingMagicOrbs[i].gameObject);
        }
        rotatingMagicOrbs.Clear();

        // Even spacing, e.g. 4 orbs sit at 0, 90, 180 and 270 degrees around the particles root's
        // forward axis.
        float angleBetweenOrbs = 360f / num;

        //creates new magic orbs
        for (int i = 0; i < num; i++)
        {
            Vector3 orbPosition = Quaternion.AngleAxis(angleBetweenOrbs * i, Vector3.up) * GetParticlesRoot().forward * radius;
            // Flattened so the ring stays level.
            orbPosition.y = 0;

            DamageSource magicOrb = Instantiate(magicOrbDS, rotatingRoot.transform).GetComponent<MagicOrbBehaviour>();
            magicOrb.gameObject.SetActive(false);
            magicOrb.transform.localPosition = orbPosition;
            magicOrb.SetSize(magicOrbStats.size);
            rotatingMagicOrbs.Add((MagicOrbBehaviour)magicOrb);
        } 

        //set orb states
        if (rotatingOrbsEnabled.Count >= rotatingMagicOrbs.Count)
        {
            for (int i = 0; i < rotatingMagicOrbs.Count; i++)
            {
                if (rotatingOrbsEnabled[i])
                {
                    rotatingMagicOrbs[i].gameObject.SetActive(true);
                }
            }
        }
        else
        {
            ActivateOrbs(activateOrbs);
        }

        // Restarts easing toward the target radius and reapplies the ring damage.
        ChangeMagicRadius();
    }

    protected override void CheckTimers()
    {
        base.CheckTimers();

        UpdateRadiusPosition();
    }

    public void CatchMagic(MagicOrbBehaviour magicOrb)
    {
        // Shows the first hidden ring orb before the rebuild, so the rebuild carries its enabled
        // flag over and the caught orb reappears in the ring.
        activeMagicOrbs.Remove(magicOrb);
        for (int i = 0; i < rotatingMagicOrbs.Count; i++)
        {
            if (!rotatingMagicOrbs[i].gameObject.activeInHierarchy)
            {
                rotatingMagicOrbs[i].gameObject.SetActive(true);
                break;
            }
        }

        // Rebuilding with currRotateMagic adds any slots Alpha has earned, and those new slots
        // come up enabled.
        SetRotatingMagicOrbs(currRotateMagic, true);
    }

    public override void Attack()
    {
        if (charVariant == CharacterVariant.Beta)
        {
            for (int i = 0; i < activeMagicOrbs.Count; i++)
            {
                // Beta: each fired orb spawns a pooled explosion at its position that deals
                // current damage plus explosionDamageInc.
                DamageSource explosion = poolManager.GetDamageSource(explosionId);
                explosion.gameObject.SetActive(true);
                explosion.SetDamage(GetCurrentDamage() + explosionDamageInc);
                explosion.SetPosition(activeMagicOrbs[i].GetPosition());
            }
            // Runs backwards so the indices stay valid if catching an orb removes it from
            // activeMagicOrbs, as Spark.CatchMagic does.
            for (int i = activeMagicOrbs.Count-1; i >= 0; i--)
            {
                activeMagicOrbs[i].CatchMagic();
            }
        }
        if (charVariant == CharacterVariant.Alpha || charVariant == CharacterVariant.Gamma)
        {
            for (int i = 0; i < activeMagicOrbs.Count; i++)
            {
                activeMagicOrbs[i].Recall();
            }
        }

        recallOrbsPS.Play();
        audioEntity.Play("recallOrbs");
    }

    protected override void UseActive()
    {
        // Ignored while the active is already running, so its timer cannot be stacked.
        if (!activeEnabled)
        {
            base.UseActive();

            activeEnabled = true;

            ChangeMagicRadius();

            //particle orbit turn on
            //Active sound
            rotatingRoot.SetSpeed(activeRotateSpeed);
            sparkOrbitPS.Play();
            audioEntity.Play("orbit");

            // Invoke looks the method up by name, so renaming DisableActive breaks this timer.
            Invoke("DisableActive", activeDuration);
        }
    }
    public void DisableActive()
    {
        if (activeEnabled)
        {
            activeEnabled = false;

            rotatingRoot.SetSpeed(rotateSpeed);
            // Ring size falls back to initRotateMagic, which drops any slots Alpha gained.
            currRotateMagic = initRotateMagic;
            SetRotatingMagicOrbs(currRotateMagic, true);

            ChangeMagicRadius();

            sparkOrbitPS.Stop();
            audioEntity.Stop("orbit");

            eventBus.Publish(new OnPlayerActiveFinished());
        }
    }
    public override void IncreaseActiveCharges(int charges = 1)
    {
        // Charges do not build up while the active is running.
        if (!activeEnabled)
        {
            base.IncreaseActiveCharges(charges);
        }
    }

    private void ChangeMagicRadius()
    {
        changingRadius = true;
        newRadius = activeEnabled ? activeRotateDistance : rotateDistance;
        for (int i = 0; i < rotatingMagicOrbs.Count; i++)
        {
            // Ring orbs only deal damage during the active, e.g. damage 10 with multiplier 1.5
            // gives 15; otherwise their damage is 0.
            rotatingMagicOrbs[i].SetDamage(activeEnabled ? GetCurrentDamage() * activeDamageMult : 0);
        }
    }
    private void UpdateRadiusPosition()
    {
        if (changingRadius)
        {
            float angleBetweenOrbs = 360f / rotatingMagicOrbs.Count;
            for (int i = 0; i < rotatingMagicOrbs.Count; i++)
            {
                Vector3 orbPosition = Quaternion.AngleAxis(angleBetweenOrbs * i, Vector3.up) * GetParticlesRoot().forward * newRadius;
                orbPosition.y = 0;

                // Each tick moves an orb 7 times deltaTime of its remaining gap, an ease-out
                // toward its target spot.
                rotatingMagicOrbs[i].transform.localPosition = Vector3.Lerp(rotatingMagicOrbs[i].transform.localPosition, orbPosition, 7f * Time.deltaTime);

                if (changingRadius)
                {
                    // Easing stops once orb 0 is within 0.2 units of its spot; the other orbs are
                    // not checked.
                    if ((orbPosition - rotatingMagicOrbs[0].transform.localPosition).magnitude < 0.2f)
                    {
                        changingRadius = false;
                    }
                }
            }
        }
    }

    public override void EndSpawn()
    {
        base.EndSpawn();

        // The end of spawn first shows the ring and pushes it out to its radius.
        ActivateOrbs(true);
        ChangeMagicRadius();
    }
    private void ActivateOrbs(bool newState)
    {
        for (int i = 0; i < rotatingMagicOrbs.Count; i++)
        {
            rotatingMagicOrbs[i].gameObject.SetActive(newState);
        }
    }

    protected override System.Collections.IEnumerator DeflectCoroutine()
    {
        // The base coroutine is started separately so that this shield timer runs alongside it.
        StartCoroutine(base.DeflectCoroutine());

        // The shield faces the same way as rotationRoot and stays up for deflectStats.duration.
        orbDeflectShield.gameObject.SetActive(true);
        orbDeflectShield.transform.rotation = rotationRoot.transform.rotation;

        yield return new WaitForSeconds(deflectStats.duration);

        orbDeflectShield.gameObject.SetActive(false);
    }

    private void LoadExtraSparkStats()
    {
        // Index 12 means the explosion damage bonus for Beta and the minimum damage for Gamma;
        // Alpha reads no extra stats.
        if (charVariant == CharacterVariant.Beta)
        {
            explosionDamageInc = playerData.variables[12];
            explosionSize = playerData.variables[13];
        }
        if (charVariant == CharacterVariant.Gamma)
        {
            minDmg = playerData.variables[12];
        }
    }

    private void OnEnemyHit(OnEnemyHit eventData)
    {
        // Only Alpha gains an orb, only for outgoing orbs and up to maxRotateMagic; the cast
        // assumes MagicOrb damage always comes from a MagicOrbBehaviour.
        if (charVariant == CharacterVariant.Alpha && eventData.DamageSource.GetDamageType() == DamageType.MagicOrb &&
            ((MagicOrbBehaviour)eventData.DamageSource).GetState() == MagicOrbState.Going &&
            currRotateMagic < maxRotateMagic)
        {
            currRotateMagic++;
        }
    }

    protected override void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        base.OnDamageSourceDeflectorCollide(eventData);

        // Only the player's own orb caught on the orb shield is fired again; any other deflection
        // gets the base handling only.
        if (eventData.DeflectorCollider == orbDeflectShield && eventData.DamageSource.GetDamageType() == DamageType.MagicOrb)
        {
            //disable the caught damage source
            ((MagicOrbBehaviour)eventData.DamageSource).Disable();

            //shoots a new magic orb
            DamageSource ds = poolManager.GetDamageSource(mainWeaponId);
            // If the pool returns nothing, the caught orb stays disabled and nothing is fired.
            if (ds != null)
            {
                ds.gameObject.SetActive(true);
                MagicOrbBehaviour magicOrb = (MagicOrbBehaviour)ds;

                //setting position, direction and auto-aim
                Vector3 magicOrbPosition = firePoint.position + firePoint.forward * rotateDistance;

                Vector3 shootDirection = target - magicOrbPosition;
                // Auto-aim adjusts the raw direction toward the target, and y is then cleared to
                // keep the shot level.
                Vector3 finalDir = autoAim.GetAutoAimDirection(magicOrbPosition, shootDirection, 20, 30, 15);
                finalDir.y = 0;

                // The Gamma flag and minDmg are passed on; minDmg stays 0 for the other variants.
                magicOrb.Shoot(magicOrbPosition, finalDir, GetCurrentDamage(), charVariant == CharacterVariant.Gamma, minDmg);

                ParryFeedback(magicOrb);

                activeMagicOrbs.Add(magicOrb);
            }
        }
    }

    public MagicOrbStats GetMagicOrbStats()
    {
        return magicOrbStats;
    }
    /// <summary>
    /// Returns the live list, so callers both see and can change Spark's own state.
    /// </summary>
    public List<MagicOrbBehaviour> GetActiveMagicOrbs()
    {
        return activeMagicOrbs;
    }
    public List<MagicOrbBehaviour> GetRotatingMagicOrbs()
    {
        return rotatingMagicOrbs;
    }
}
