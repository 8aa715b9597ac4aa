/*
 * Runs a stationary boss that keeps a pool of shooting-tentacle minions spawning around it and
 * picks among four attacks. The attacks are: swallowing the side islands while tentacles in dodge
 * mode ring the arena, a rotating multi-arm bullet spiral from the center, radial bullet waves
 * from active tentacles, and spinning tentacles with attached bullets. Tentacle spawning runs in
 * one long coroutine whose handle is stored, so attacks can stop it and later restart it. Killing
 * a tentacle with a damage source hurts the boss. Below its second-phase health the boss clears
 * its available attacks and keeps swallowing random side islands.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;

public class ToxicTentacles : Boss
{
    [Header("TOXIC TENTACLES")]
    [SerializeField]
    private Transform centerFirePoint;

    [SerializeField]
    private float innerRadius;
    [SerializeField]
    private float outerRadius;

    [SerializeField]
    private SinkingIslands pathIsland;

    [SerializeField]
    private GameObject shootTentaclePrefab;
    [SerializeField]
    private GameObject spinTentaclePrefab;

    [SerializeField]
    private IslandSwallow centerIsland;
    [SerializeField]
    private List<IslandSwallow> sideIslands;
    [SerializeField]
    private List<SpinningTentacle> spinningTentacles;

    [SerializeField]
    private ParticleSystem spiralAppearPS;


    /// <summary>
    /// These are all read from enemyData.variables in the fixed order 0 to 19; the int fields are
    /// truncated casts.
    /// </summary>
    private int maxShootingTentacles;
    private float shootTentacleSpawnRate;
    private float tentacleKillDamage;

    private int dodgeBulletSpeedInc;
    private int dodgeAttackRateInc;
    private float dodgeDuration;
    private int numDodgeTentacles;

    private float spiralSpeed;
    private float spiralDuration;
    private int numSpirals;
    private int spiralDoorPercent;
    private int spiralNumDoor;

    private float timeBtwSwallow;
    private float swallowDuration;

    private int waveNumBullets;
    private int waveDeflectablePercent;

    private float spinLength;
    private int spinNumBullets;
    private float spinSpeed;
    private float spinDuration;

    /// <summary>
    /// A pool of pre-instantiated tentacles reused by index. activeTentacles holds the ones that
    /// were up when spawning stopped, so that many can be brought back.
    /// </summary>
    private List<ShootingTentacle> shootingTentacles;
    private List<ShootingTentacle> activeTentacles;
    /// <summary>
    /// Handle of the running SpawnShootingTentacles loop; StopSpawnTentacles and ShootBulletWaves
    /// stop the loop through it.
    /// </summary>
    private Coroutine spawnCoroutine;
    /// <summary>
    /// A shared stop flag for every ShootSpiralLine coroutine; ShootSpiral clears it after
    /// spiralDuration.
    /// </summary>
    private bool shootingSpiral;

    protected override void Awake()
    {
        base.Awake();

        // Movement is switched off as soon as the boss wakes.
        basicStats.canMove = false;
    }
    protected override void GetStatsDataNormal()
    {
        base.GetStatsDataNormal();

        maxShootingTentacles = (int) enemyData.variables[0];
        shootTentacleSpawnRate = enemyData.variables[1];
        tentacleKillDamage = enemyData.variables[2];

        dodgeBulletSpeedInc = (int) enemyData.variables[3];
        dodgeAttackRateInc = (int) enemyData.variables[4];
        dodgeDuration = enemyData.variables[5];
        numDodgeTentacles = (int) enemyData.variables[6];
        
        spiralSpeed = enemyData.variables[7];
        spiralDuration = enemyData.variables[8];
        numSpirals = (int) enemyData.variables[9];
        spiralDoorPercent = (int) enemyData.variables[10];
        spiralNumDoor = (int) enemyData.variables[11];

        timeBtwSwallow = enemyData.variables[12];
        swallowDuration = enemyData.variables[13];

        waveNumBullets = (int) enemyData.variables[14];
        waveDeflectablePercent = (int) enemyData.variables[15];
        
        spinLength = enemyData.variables[16];
        spinNumBullets = (int) enemyData.variables[17];
        spinSpeed = enemyData.variables[18];
        spinDuration = enemyData.variables[19];
    }
    protected override void Start()
    {
        base.Start();

        // Spiral arms aim off centerFirePoint.forward at each shot, so this component's speed and
        // duration shape the spiral.
        CurveRotation curveRotation = centerFirePoint.gameObject.GetComponent<CurveRotation>();
        curveRotation.SetSpeed(spiralSpeed);
        curveRotation.SetDuration(spiralDuration);

        // Fifteen tentacles are pooled. The spawn routines index into this list, so
        // maxShootingTentacles and the dodge tentacle count must fit within it.
        for(int i = 0; i < 15; i++)
        {
            ShootingTentacle tentacle = Instantiate(shootTentaclePrefab, entityRoot).GetComponent<ShootingTentacle>();
            tentacle.gameObject.SetActive(false);
            shootingTentacles.Add(tentacle);
        }

        eventBus.Subscribe<OnEnemyDeath>(OnEnemyDeath);
    }
    public override void Init()
    {
        base.Init();

        shootingTentacles = new List<ShootingTentacle>();
        activeTentacles = new List<ShootingTentacle>();
        shootingSpiral = false;
    }
    public override void EndSpawn()
    {
        base.EndSpawn();

        // Spawning starts when the spawn sequence ends, with no delay. Any stored tentacles are
        // respawned at new positions.
        ResumeSpawnTentacles(0f, false);
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventBus.Unsubscribe<OnEnemyDeath>(OnEnemyDeath);
    }
    protected override void UpdateBehaviour()
    {
        if(!isAttacking)
        {
            // secondPhasePercentage is a percent: 40 with a max health of 1000 gives a threshold
            // of 400.
            float secondPhaseHealth = basicStats.maxHealth * (secondPhasePercentage / 100f);

            // The phase check runs only between attacks, and it takes priority over the attack
            // timer for that frame.
            if(!secondPhase && basicStats.currentHealth <= secondPhaseHealth)
            {
                StartSecondPhase();
            }
            else if((attackTimer -= Time.deltaTime) <= 0f)
            {
                DoRandomAttack();
            }
        }
    }
    protected override void DoRandomAttack()
    {
        base.DoRandomAttack();

        // An empty attack list starts nothing, and currAttack is used only after this check.
        if(availableAttacks.Count <= 0)
            return;

        switch(availableAttacks[currAttack].attack)
        {
            case BossAttacks.kIslandDodge:
                StartCoroutine(SwallowAllSideIslands());
                break;
            case BossAttacks.kSpiralTentacles:
                StartCoroutine(ShootSpiral());
                break;
            case BossAttacks.kBulletWave:
                StartCoroutine(ShootBulletWaves());
                break;
            case BossAttacks.kSpinningTentacles:
                SpinTentacles();
                break;
            default:
                break;
        }
    }
    public override void KillAllMinions()
    {
        base.KillAllMinions();

        foreach(ShootingTentacle tentacle in shootingTentacles)
        {
            if(tentacle.gameObject.activeInHierarchy)
            {
                tentacle.KillEnemy(null);
            }
        }

        foreach(SpinningTentacle tentacle in spinningTentacles)
        {
            if(tentacle.gameObject.activeInHierarchy)
            {
                tentacle.Hide();
            }
        }

        // Every island is forced back, including ones still mid-swallow from SwallowIslands or an
        // attack.
        RecoverIslands();
    }
    private void HideTentacles()
    {
        foreach(ShootingTentacle tentacle in shootingTentacles)
        {
            if(tentacle.gameObject.activeInHierarchy)
            {
                // Unlike KillAllMinions, this takes tentacles off the wave manager without killing
                // them, so they can be re-added later.
                WorldManager.Instance.GetWaveManager().RemoveEnemy(tentacle);
                tentacle.Hide();
            }
        }

        foreach(SpinningTentacle tentacle in spinningTentacles)
        {
            if(tentacle.gameObject.activeInHierarchy)
            {
                tentacle.Hide();
            }
        }
    }
    private void RecoverIslands()
    {
        centerIsland.ForceIslandRecover();

        for(int i = 0; i < sideIslands.Count; i++)
        {
            sideIslands[i].ForceIslandRecover();
        }
    }
    protected override void StartSecondPhase()
    {
        secondPhase = true;
        // A zero timer makes the next idle frame try an attack at once.
        attackTimer = 0f;
        availableAttacks.Clear();
        StartCoroutine(SwallowIslands());
    }
    private void OnEnemyDeath(OnEnemyDeath eventData)
    {
        // Only a tentacle death that has a damage source, while the boss isn't stunned, costs the
        // boss tentacleKillDamage.
        if(eventData.DamageSource != null && !alteredStates.IsStunned && eventData.Enemy.GetEnemyType() == EnemyType.ShootingTentacle)
        {
            ForceReceiveDamage(tentacleKillDamage);
        }
    }
    private void StopSpawnTentacles()
    {
        foreach(ShootingTentacle tentacle in shootingTentacles)
        {
            if(tentacle.gameObject.activeInHierarchy)
            {
                // Remembers which tentacles were up before hiding them, so a restart can restore
                // that many.
                activeTentacles.Add(tentacle);
            }
        }

        HideTentacles();
        // Relies on spawnCoroutine, which is set by ResumeSpawnTentacles.
        StopCoroutine(spawnCoroutine);
    }
    private void ResumeSpawnTentacles(float delay, bool preservePosition)
    {
        // The handle is overwritten on each call, so the previous loop has to be stopped first, as
        // every caller here does.
        spawnCoroutine = StartCoroutine(SpawnShootingTentacles(delay, preservePosition));
    }
    private IEnumerator SpawnShootingTentacles(float delay, bool preservePosition)
    {
        yield return new WaitForSeconds(delay);

        //If we have tentacles active 
        for(int i = 0; i < activeTentacles.Count; i++)
        {
            // With preservePosition, the same tentacles restart where they stood; otherwise one
            // fresh tentacle spawns for each remembered one.
            if(preservePosition)
            {
                activeTentacles[i].Init();
                WorldManager.Instance.GetWaveManager().AddEnemy(activeTentacles[i]);
            }
            else
            {
                SpawnShootingTentacle();
            }
        }

        // Cleared so the next stop records a fresh set.
        activeTentacles.Clear();

        while(true)
        {
            // Runs until stopped, spawning at most one tentacle per interval.
            yield return new WaitForSeconds(shootTentacleSpawnRate);
            SpawnShootingTentacle();
        }
    }
    private void SpawnShootingTentacle()
    {
        // Takes the first free slot below maxShootingTentacles; if all are active, nothing spawns
        // on this tick.
        for(int i = 0; i < maxShootingTentacles; i++)
        {
            if(!shootingTentacles[i].gameObject.activeInHierarchy)
            {
                // Even odds of the inner or outer ring around the center fire point, flattened to
                // a height of 0.
                float radius = (UnityEngine.Random.value < 0.5f) ? innerRadius : outerRadius;
                Vector3 randomPos = WorldManager.Instance.GetFloorPoint(centerFirePoint.position, radius, true, true);
                randomPos.y = 0f;

                shootingTentacles[i].transform.position = randomPos;
                shootingTentacles[i].Init();

                WorldManager.Instance.GetWaveManager().AddEnemy(shootingTentacles[i]);

                break;
            }

        }

    }
    private IEnumerator SwallowIslands()
    {
        while(true)
        {
            if(!alteredStates.IsStunned)
            {
                // Shuffling, then taking the first unswallowed island, picks a random free one. If
                // all are swallowed, this round does nothing.
                sideIslands.Shuffle();
                for(int i = 0; i < sideIslands.Count; i++)
                {
                    if(!sideIslands[i].IsSwallowed())
                    {
                        sideIslands[i].Swallow(0.7f, swallowDuration);
                        break;
                    }
                }
            }

            yield return new WaitForSeconds(timeBtwSwallow);
        }
    }
    private IEnumerator SwallowAllSideIslands()
    {
        for(int i = 0; i < sideIslands.Count; i++)
        {
            // The swallow duration covers the dodge window plus one second.
            sideIslands[i].Swallow(0.7f, dodgeDuration + 1f);
        }

        StopSpawnTentacles();

        // The second phase doubles the ring: 4 tentacles become 8.
        int amountOfTentacles = (secondPhase) ? numDodgeTentacles * 2 : numDodgeTentacles;

        yield return new WaitForSeconds(2f);

        for(int i = 0; i < amountOfTentacles; i++)
        {
            // Slots that are already active are skipped, so that index's place in the ring stays
            // empty.
            if(!shootingTentacles[i].gameObject.activeInHierarchy)
            {
                Vector3 dir = 1.5f * innerRadius * centerFirePoint.forward;
                // Integer division spaces them at 1.5 times innerRadius from the world origin.
                // With 8 tentacles they sit 45 degrees apart; with 7 the step is 51, leaving a
                // wider gap before the first.
                dir = Quaternion.AngleAxis(360 / amountOfTentacles * i, Vector3.up) * dir;
                dir.y = 0f;
                shootingTentacles[i].transform.position = dir;

                shootingTentacles[i].Init();
                shootingTentacles[i].SetDodgeMode(dodgeBulletSpeedInc, dodgeAttackRateInc);
                WorldManager.Instance.GetWaveManager().AddEnemy(shootingTentacles[i]);
            }
        }

        yield return new WaitForSeconds(dodgeDuration);

        // Ending the dodge kills the ring and restores the islands; spawning then resumes two
        // seconds later with fresh positions.
        KillAllMinions();

        ResumeSpawnTentacles(2f, false);
        EndAttack();
    }
    private IEnumerator ShootSpiral()
    {
        float appearDelay = 0.7f;
        float timeHide = 1f;

        // The center island is swallowed for the length of the spiral. The arms start after
        // appearDelay, and the attack ends timeHide after they stop.
        centerIsland.Swallow(appearDelay, spiralDuration, timeHide);

        yield return new WaitForSeconds(appearDelay);

        spiralAppearPS.Play();
        
        centerFirePoint.localRotation = Quaternion.identity;

        // All arms share one stop flag, so they start together and all stop when ShootSpiral
        // clears it.
        for(int i = 0; i < numSpirals; i++)
        {
            StartCoroutine(ShootSpiralLine(i));
        }

        yield return new WaitForSeconds(spiralDuration);
        
        shootingSpiral = false;

        yield return new WaitForSeconds(timeHide);

        EndAttack();
    }
    private IEnumerator ShootSpiralLine(int i)
    {
        shootingSpiral = true;
        // Integer step between arms: 3 arms are 120 degrees apart, and 7 arms are 51 degrees
        // apart.
        int startingAngle = 360 / numSpirals;

        bool door = false;
        int doorCount = 0;

        while(shootingSpiral)
        {
            if(!door)
            {
                // Once a door opens, it stays open for spiralNumDoor bullets. With a value of 3,
                // three shots in a row are deflectable, and then the roll resumes.
                door = Random.Range(0, 100) < spiralDoorPercent;
            }

            DamageSource ds = poolManager.GetDamageSource(damageSourceId);
            if(ds != null)
            {
                ds.gameObject.SetActive(true);

                Vector3 position = centerFirePoint.position;
                Vector3 dir = Quaternion.AngleAxis(startingAngle * i, Vector3.up) * centerFirePoint.forward;
                ProjectileBehaviour proj = (ProjectileBehaviour) ds;
                proj.Shoot(position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
                proj.ChangeDeflectable(door);
            }

            if(door)
            {
                doorCount++;
            }
            if(doorCount == spiralNumDoor)
            {
                door = false;
                doorCount = 0;
            }

            // Each arm fires ten bullets a second while the flag is set.
            yield return new WaitForSeconds(0.1f);
        }
    }
    private IEnumerator ShootBulletWaves()
    {
        float timeWave = 3f;
        float appearDelay = 0.3f;
        
        // Stops spawning without recording tentacles, unlike StopSpawnTentacles; the tentacles
        // stay registered and are only drowned.
        StopCoroutine(spawnCoroutine);

        HideTentaclesForWave();

        yield return new WaitForSeconds(timeWave);

        // Spawning restarts as the tentacles reappear, so bullets fire from whichever tentacles
        // are active 0.3 seconds later.
        ResumeSpawnTentacles(0f, true);
        AppearTentaclesForWave();
        
        yield return new WaitForSeconds(appearDelay);

        for(int i = 0; i < shootingTentacles.Count; i++)
        {
            if(shootingTentacles[i].gameObject.activeInHierarchy)
            {
                // One roll per tentacle, so every bullet in its ring shares the flag.
                bool deflectable = Random.Range(0, 100) < waveDeflectablePercent;

                Vector3 pos = shootingTentacles[i].GetPosition();
                pos.y = 1f;
                for(int j = 0; j < waveNumBullets; j++)
                {
                    DamageSource ds = poolManager.GetDamageSource(damageSourceId);
                    if(ds != null)
                    {
                        ds.gameObject.SetActive(true);

                        // Integer step: 12 bullets are 30 degrees apart, all measured from the
                        // boss's facing and fired at height 1.
                        Vector3 dir = Quaternion.AngleAxis(360 / waveNumBullets * j, Vector3.up) * rotationRoot.forward;
                        ProjectileBehaviour proj = (ProjectileBehaviour) ds;
                        proj.Shoot(pos, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
                        proj.ChangeDeflectable(deflectable);
                    }
                }
            }
        }

        EndAttack();
    }
    private void AppearTentaclesForWave()
    {
        foreach(ShootingTentacle t in shootingTentacles)
        {
            t.Appear();
        }
    }
    private void HideTentaclesForWave()
    {
        foreach(ShootingTentacle t in shootingTentacles)
        {
            t.Drown();
        }
    }
    private void SpinTentacles()
    {
        // Every spinning tentacle runs its own sequence in parallel, and each sequence calls
        // EndAttack when it finishes.
        foreach(SpinningTentacle t in spinningTentacles)
        {
            StartCoroutine(SpawnSpinningTentacles(t));
        }
    }
    private IEnumerator SpawnSpinningTentacles(SpinningTentacle tentacle)
    {
        // Timeline for each tentacle: spawn, bullets after 0.5 s, spin after another 1 s for
        // spinDuration, stop, then hide 0.5 s later.
        float spawnDelay = 0.5f;
        float spinDelay = 1f;

        tentacle.Spawn();

        yield return new WaitForSeconds(spawnDelay);

        tentacle.SpawnBullets(spinNumBullets, spinLength, GetCurrentDamage());

        yield return new WaitForSeconds(spinDelay);

        tentacle.Spin(spinSpeed, spinDuration);

        yield return new WaitForSeconds(spinDuration);

        tentacle.StopSpin();

        yield return new WaitForSeconds(spawnDelay);

        tentacle.Hide();

        EndAttack();
    }
}
