/*
 * Runs a two-phase boss that walks toward its target between attacks. When attackTimer runs out,
 * it plays an attack animation, and that animation's events call back into the public methods here
 * to spawn bullet patterns. Projectiles come from pools keyed by id: the inherited damageSourceId,
 * plus a pixel-bullet pool and a bouncing-ball pool that Start builds with sizes read in
 * GetStatsDataNormal. Bouncing balls are tracked through the event bus. Deflector and wall hits
 * send them back, damage the boss or make them explode, and destroy events lower the live count
 * that caps new throws. The second phase adds a moving wave spin, a double ranged volley and two
 * balls per throw.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dorradex.Managers;
using Random = UnityEngine.Random;

public class McQueen : Boss
{
    [Header("MCQUEEN")]
    [SerializeField] private Collider deflector;
    [SerializeField] private SpriteRenderer chargeImage;
    [SerializeField] private GameObject pixelBulletDS;
    [SerializeField] private GameObject ballDS;
    [SerializeField] private Transform pixelWallPos;
    [SerializeField] private AreaBehaviour spinArea;
    /// <summary>
    /// Candidate dash targets for the ranged attack. GetClosestCornerPos picks the one farthest
    /// from the player.
    /// </summary>
    [SerializeField] private List<Transform> corners;
    /// <summary>
    /// Colliders that reflect balls and set off an Explode fan at the point of contact.
    /// </summary>
    [SerializeField] private List<Collider> bouncingWalls;

    [Header("EFFECTS")]
    [SerializeField] private ParticleSystem spawnPS;
    [SerializeField] private ParticleSystem rightPropelerPS;
    [SerializeField] private ParticleSystem leftPropelerPS;
    [SerializeField] private ParticleSystem spinPS;
    [SerializeField] private ParticleSystem deflectPS;
    [SerializeField] private ParticleSystem rangeAttackLinePS;
    [SerializeField] private ParticleSystem rangeAttackLineReleasePS;
    [SerializeField] private ParticleSystem landMarkerPS;
    [SerializeField] private GameObject droneBlowUpPS;

    private float spinDamage;
    private float spinTickTime;
    private float spinDuration;
    private float timeBtwBullets;

    private int spinNumWaves;
    private int spinWavesBullets;

    private float arcAngle;
    private int arcNumBullets;

    private int arrowNumBullets;
    private int arrowWidth;

    private int rangeDistBtwBullets;
    private float rangeSpeedOffset;
    private int rangeDistance;

    private float wallWidth;
    private int wallNumBullets;
    private float wallDuration;
    private float wallPixelNumBullets;

    private int explosionNumBullets;
    private float bouncingBallSpeed;
    private float wallPixelBulletSpeed;
    
    /// <summary>
    /// Percent chance, checked against a roll of 0 to 99, that a player-hit ball is sent back. Each
    /// failed roll raises it by deflectPercInc, for at most maxAmountOfDeflects raises.
    /// </summary>
    private int deflectPercent;
    private int deflectPercInc;
    private int droneDamage;
    private int maxBouncingBalls;
    private int maxAmountOfDeflects;
    /// <summary>
    /// Number of live balls. It goes up for each ball thrown and down in OnProjectileDestroy, and
    /// it is capped by maxBouncingBalls.
    /// </summary>
    private int currentBalls;
    private int currDeflects;
    private int droneBlowPSId;

    /// <summary>
    /// Set during the second-phase spin so UpdateBehaviour keeps the boss moving while that attack
    /// runs.
    /// </summary>
    private bool forceMovement;

    private int pixelBulletId;
    private int ballId;

    protected override void GetStatsDataNormal()
    {
        base.GetStatsDataNormal();

        //STATS
        spinDamage = enemyData.variables[0];
        spinTickTime = enemyData.variables[1];
        spinDuration = enemyData.variables[2];
        timeBtwBullets = enemyData.variables[3];

        // Slots holding counts or distances are cast to int and lose any fraction; the float slots
        // keep theirs.
        spinNumWaves = (int)enemyData.variables[4];
        spinWavesBullets = (int)enemyData.variables[5];

        arcAngle = enemyData.variables[6];
        arcNumBullets = (int)enemyData.variables[7];

        arrowNumBullets = (int)enemyData.variables[8];
        arrowWidth = (int)enemyData.variables[9];

        rangeDistBtwBullets = (int)enemyData.variables[10];
        rangeSpeedOffset = enemyData.variables[11];
        rangeDistance = (int)enemyData.variables[12];

        wallWidth = enemyData.variables[13];
        wallNumBullets = (int)enemyData.variables[14];
        wallDuration = enemyData.variables[15];
        wallPixelNumBullets = enemyData.variables[16];
        wallPixelBulletSpeed = enemyData.variables[17];

        bouncingBallSpeed = enemyData.variables[18];

        explosionNumBullets = (int)enemyData.variables[19];

        // deflectPercent is only a starting value. Failed deflect rolls change it at runtime, and
        // within this class it is set back only when these stats are read again.
        deflectPercent = (int)enemyData.variables[20];
        deflectPercInc = (int)enemyData.variables[21];
        droneDamage = (int)enemyData.variables[22];
        maxBouncingBalls = (int)enemyData.variables[23];
        maxAmountOfDeflects = (int)enemyData.variables[24];
    }

    protected override void Start()
    {
        base.Start();

        GameObject spawnedDS = Instantiate(pixelBulletDS, entityRoot);
        DamageSource ds = spawnedDS.GetComponent<DamageSource>();
        // The pixel-bullet pool holds wallNumBullets items. Once all of them are in flight,
        // ShootPixelBullet gets null and skips those shots.
        poolManager.AddDamageSource(ds.gameObject, wallNumBullets); //ADD POOL
        pixelBulletId = ds.GetId();

        spawnedDS = Instantiate(ballDS, entityRoot);
        ds = spawnedDS.GetComponent<DamageSource>();
        // The ball pool size equals the same cap that DoRandomAttack and ShootBouncingBall check
        // before throwing.
        poolManager.AddDamageSource(ds.gameObject, maxBouncingBalls); //ADD POOL
        ballId = ds.GetId();

        // These two subscriptions drive ball tracking and deflection. OnDestroy removes them.
        eventBus.Subscribe<OnProjectileDestroy>(OnProjectileDestroy);
        eventBus.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
        // Holds one blow-up effect per possible ball; a ball that hits a wall plays one at its
        // position.
        droneBlowPSId = RunManager.Instance.GetParticleManager().AddParticleSystem(droneBlowUpPS, maxBouncingBalls, true, entityRoot);

        // The propellers run from Start until PlaySpawnPS turns them off 0.3 seconds into Spawn.
        TurnPropelers(true);
        // The spin damage area gets its damage once here and is only switched on while Spin runs.
        spinArea.SetDamage(spinDamage);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // It only unsubscribes when a bus is present.
        if(eventBus != null)
        {
            eventBus.Unsubscribe<OnProjectileDestroy>(OnProjectileDestroy);
            eventBus.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
        }
    }

    public override void Spawn()
    {
        base.Spawn();
        StartCoroutine(PlaySpawnPS());
    }

    private IEnumerator PlaySpawnPS()
    {
        yield return new WaitForSeconds(.3f);
        spawnPS.Play();
        TurnPropelers(false);
    }

    protected override void UpdateBehaviour()
    {
        // Targeting and movement run when the boss is idle, or during an attack if forceMovement
        // is set. The phase check and attack timing run only when idle.
        if (!isAttacking || forceMovement)
        {            
            SpotTarget();

            if (IsPathCompleted())
            {
                Move();
            }

            if (!isAttacking)
            {
                // For example, maxHealth 1000 and secondPhasePercentage 50 give 500, so the switch
                // happens once health is 500 or less.
                float maxPhaseHP = basicStats.maxHealth * (secondPhasePercentage / 100f);

                // secondPhase stops the switch from happening twice. On that frame the attack
                // timer is not touched.
                if (!secondPhase && (basicStats.currentHealth <= maxPhaseHP))
                {
                    StartSecondPhase();
                }
                else if ((attackTimer -= Time.deltaTime) <= 0f)
                {
                    // attackTimer counts down only on idle frames, so time spent inside an attack
                    // does not shorten the wait before the next one.
                    DoRandomAttack();
                }

                Rotate();
            }
        }
    }

    protected override void Move()
    {  
        if (basicStats.canMove)
        {
            // The path is only refreshed after a target has been spotted or is being followed.
            // Otherwise the boss holds its position.
            if (targetSpotted || followingTarget)
            {                
                UpdatePath(true);
            }
        }
    }

    protected override void DoRandomAttack()
    {
        base.DoRandomAttack();

        // If the list is still empty after the base call, no attack starts.
        if(availableAttacks.Count <= 0)
        {
            return;
        }

        // The current path is dropped so the boss stops in place before the attack begins.
        ResetPath();
        // For each attack except the ranged hit and a throw blocked by the ball cap, this only
        // starts an animation. That animation's events later call StartSpin, Slash, ShootArrow,
        // PixelWall, Land or ShootBouncingBall. The ranged hit instead starts the dash coroutine.
        switch (availableAttacks[currAttack].attack)
        {
            case BossAttacks.qSpinning:
                anim.Play("StartSpin");
                break;
            case BossAttacks.qComboSlash:
                anim.Play("RightSlash");
                break;
            case BossAttacks.qRangedHit:
                StartRangeHit();
                break;
            case BossAttacks.qPixelWall:
                anim.Play("FloorJump");
                TurnPropelers(true);
                break;
            case BossAttacks.qBounceBall:
                // At the ball cap the attack ends at once with no throw, so the boss goes straight
                // back to its idle loop.
                if(currentBalls < maxBouncingBalls)
                {
                    anim.Play("ShootBounceBall");
                }
                else
                {
                    EndAttack();
                }
                break;
        }
    }

    protected override void UpdateAnimatorValues()
    {
        base.UpdateAnimatorValues();
        anim.SetBool("isAttacking", isAttacking);
    }

    protected override void StartSecondPhase()
    {
        secondPhase = true;
        attackTimer = 0; //There is no animation of entering second phase for McQueen
        availableAttacks.Clear(); //Clear available attacks so it starts with second phase ones
    }

    private void TurnPropelers(bool state)
    {
        // The particles and the looping jetpack sound always switch on and off together.
        if (state)
        {
            rightPropelerPS.Play();
            leftPropelerPS.Play();
            audioEntity.Play("jetpack");
        }
        else
        {
            rightPropelerPS.Stop();
            leftPropelerPS.Stop();
            audioEntity.Stop("jetpack");
        }
    }

    public override void KillEnemy(DamageSource ds)
    {
        spinArea.Disable();
        TurnPropelers(false);
        // The dissolve and the shutdown of the spin area and propellers happen before the base
        // kill logic runs.
        visualEffects.Dissolve(true, 3);  
        base.KillEnemy(ds);
    }

    public void StartSpin()
    {
        // Called from the spin animation event. In the second phase the boss also fires waves and
        // keeps moving until ShootWaves clears forceMovement.
        StartCoroutine(Spin());
        spinPS.Play();

        if (secondPhase)
        {
            forceMovement = true;
            StartCoroutine(ShootWaves());
        }
    }

    private IEnumerator Spin()
    {
        // For example, spinDuration 3 and timeBtwBullets 0.1 give 30 bullets; the cast drops any
        // remainder.
        int numBullets = (int)(spinDuration / timeBtwBullets);

        spinArea.gameObject.SetActive(true);
        audioEntity.Play("spin");
        for (int i = 0; i < numBullets; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);

            if (ds != null)
            {
                ds.gameObject.SetActive(true); //ACTIVATE
                ProjectileBehaviour proj = (ProjectileBehaviour)ds;
                Vector3 position = transform.position;
                // Bullets start at the boss's centre but at the firePoint's height, so they do not
                // spawn ahead of the spinning body.
                position.y = firePoint.position.y;

                // Each bullet takes an independent random whole-degree heading from 0 to 359
                // around firePoint.forward.
                Vector3 direction = Quaternion.AngleAxis(Random.Range(0, 360), Vector3.up) * firePoint.forward;
                proj.Shoot(position, direction, GetCurrentBulletSpeed(), GetCurrentDamage());
            }

            yield return new WaitForSeconds(timeBtwBullets);
        }

        // The sound, the damage area and the attack all end after the last bullet's wait.
        audioEntity.Stop("spin");
        spinArea.Disable();
        EndAttack();
    }

    private IEnumerator ShootWaves()
    {
        // For example, spinDuration 3 with 4 waves spaces the waves 0.75 seconds apart, spanning
        // the spin. With 12 bullets per wave, the integer division gives 30 degrees between
        // bullets.
        float timeBtwWaves = spinDuration / spinNumWaves;
        float angle = 360 / spinWavesBullets;

        for (int i = 0; i < spinNumWaves; i++)
        {
            for (int j = 0; j < spinWavesBullets; j++)
            {
                DamageSource ds = poolManager.GetDamageSource(damageSourceId);

                if (ds != null)
                {
                    ds.gameObject.SetActive(true); //ACTIVATE
                    ProjectileBehaviour proj = (ProjectileBehaviour)ds;
                    Vector3 position = transform.position;
                    position.y = firePoint.position.y;

                    Vector3 direction = Quaternion.AngleAxis(angle * j, Vector3.up) * firePoint.forward;
                    proj.Shoot(position, direction, GetCurrentBulletSpeed(), GetCurrentDamage());
                    // Wave bullets cannot be deflected, unlike the plain spin bullets.
                    proj.ChangeDeflectable(false);
                }
            }

            yield return new WaitForSeconds(timeBtwWaves);
        }

        // Movement during attacks stops only after the last wave's wait, which is about when Spin
        // ends.
        forceMovement = false;
    }

    public void Slash(bool deflectable)
    {
        // For example, arcAngle 90 with 6 bullets gives a step of 15 starting at -45. The bullets
        // go at -45, -30, -15, 0, 15 and 30 degrees around firePoint.forward.
        float distBtwBullets = arcAngle / arcNumBullets;
        float arcInitAngle = arcAngle * -.5f;
        LookAtPosition(target);
        audioEntity.Play("slash");

        for (int i = 0; i < arcNumBullets; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);

            if (ds != null)
            {
                ds.gameObject.SetActive(true); //ACTIVATE
                Vector3 direction = Quaternion.AngleAxis(arcInitAngle + (distBtwBullets * i), Vector3.up) * firePoint.forward;
                ProjectileBehaviour proj = (ProjectileBehaviour)ds;
                proj.Shoot(firePoint.position, direction, GetCurrentBulletSpeed(), GetCurrentDamage());
                // The right-slash event passes true and the left-slash event passes false, so only
                // the right slash can be deflected.
                proj.ChangeDeflectable(deflectable);
            }
        }
    }

    public void ShootArrow()
    {
        //Arrow should shoot towards the player (No raycast needed)
        LookAtPosition(target);

        // For example, arrowWidth 4 with 4 bullets gives a step of 1. Pairs go 1, 2 and 3 units to
        // each side and as far back, making a V behind the tip: 7 bullets in all, every one flying
        // along firePoint.forward.
        float distBtwBullets = (float)arrowWidth / arrowNumBullets;
        Vector3 middlePoint = firePoint.position;
        ShootArrowBullet(middlePoint);

        //Arrow
        for (int i = 0; i < arrowNumBullets; i++)
        {
            if (i != 0) //First bullet is from firepoint
            {
                var offset = distBtwBullets * i;
                ShootArrowBullet(middlePoint + (firePoint.right * offset) - (firePoint.forward * offset));
                ShootArrowBullet(middlePoint - (firePoint.right * offset) - (firePoint.forward * offset));
            }
        }

        // The arrow fires all at once, so the attack ends in the same call.
        EndAttack();
    }

    private void ShootArrowBullet(Vector3 position)
    {
        DamageSource ds = poolManager.GetDamageSource(damageSourceId);

        if (ds != null)
        {
            ds.gameObject.SetActive(true); //ACTIVATE
            ProjectileBehaviour proj = (ProjectileBehaviour)ds;
            proj.Shoot(position, firePoint.forward, GetCurrentBulletSpeed(), GetCurrentDamage());
        }
    }

    private void StartRangeHit()
    {
        StartCoroutine(MoveToCorner());
    }

    private IEnumerator MoveToCorner()
    {
        // The chosen point is the corner farthest from the player, lifted to the boss's current
        // height.
        Vector3 position = GetClosestCornerPos();
        LookAtPosition(position);
        agent.SetDestination(position);
        // Dash speed is 14 times the current move speed, so the boss crosses the arena quickly.
        agent.speed = GetCurrentSpeed() * 14;

        anim.Play("Dash");
        TurnPropelers(true);
        // The loop checks once per frame until the agent reaches the corner.
        while (!IsPathCompleted()) 
        {
            yield return null;
        }

        TurnPropelers(false);
        // The boss faces the world origin, so the ranged lines cross the arena from the corner.
        LookAtPosition(Vector3.zero);
        anim.Play("RangeHit", -1, 0f);
        audioEntity.Play("rangedHit");
        // The charge line plays until the RangeHit animation event stops it.
        rangeAttackLinePS.Play();
    }

    public void RangeHit()
    {
        rangeAttackLinePS.Stop();
        rangeAttackLineReleasePS.Play();
        // This fires one volley, or two in the second phase, 0.3 seconds apart.
        StartCoroutine(ShootRangedLines(secondPhase ? 2 : 1, .3f));
    }

    private IEnumerator ShootRangedLines(int amount, float delay)
    {
        for(int j = 0; j < amount; j++)
        {
            // For example, rangeDistance 20 and rangeDistBtwBullets 5 give 8 shots: four pairs at
            // forward offsets -5, 0, 5 and 10 from firePoint.
            int totalShots = (rangeDistance / rangeDistBtwBullets) * 2;
            int distBtwBullets = -5;
            // side alternates between right (1) and left (-1). The offset grows only after every
            // second shot, so each right and left pair shares a row.
            int side = 1;
            
            for (int i = 1; i <= totalShots; i++)
            {
                DamageSource ds = poolManager.GetDamageSource(damageSourceId);

                if (ds != null)
                {
                    ds.gameObject.SetActive(true); //ACTIVATE
                    ProjectileBehaviour proj = (ProjectileBehaviour)ds;
                    // Each bullet's speed is jittered by up to rangeSpeedOffset either way, so the
                    // rows stagger as they travel.
                    proj.Shoot(firePoint.position + (firePoint.forward * distBtwBullets), firePoint.right * side, GetCurrentBulletSpeed() + Random.Range(-rangeSpeedOffset,rangeSpeedOffset), GetCurrentDamage());
                    // Only the bullets going left (side -1) can be deflected.
                    proj.ChangeDeflectable(side < 0 ? true : false);
                }

                side *= -1;
                if (i % 2 == 0)
                {                    
                    distBtwBullets += rangeDistBtwBullets;                    
                }
            }

            yield return new WaitForSeconds(delay);
        }

        // The attack ends only after the last volley's delay.
        EndAttack();
    }

    private Vector3 GetClosestCornerPos()
    {
        Vector3 position = Vector3.zero;
        // maxDist starts at 0. With no corners, or with every corner at the player's position, the
        // result stays at the origin at the boss's height.
        float maxDist = 0f;

        foreach (Transform t in corners)
        {
            float dist = (t.position - RunManager.Instance.GetActivePlayer().GetPosition()).magnitude;

            if(dist > maxDist)
            {
                maxDist = dist;
                position = t.position;
            }
        }

        return new Vector3(position.x, transform.position.y, position.z);
    }

    public void Land()
    {        
        // Land covers both states. While attacking, it puts the boss at pixelWallPos facing the
        // origin, unable to take damage and with the agent off. Otherwise it puts the boss at the
        // origin facing the player, lets it take damage again and stops the propellers.
        Vector3 nextPos = isAttacking ? pixelWallPos.position : Vector3.zero;
        Vector3 lookAtPos = isAttacking ? Vector3.zero : RunManager.Instance.GetActivePlayer().GetPosition();

        canReceiveDamage = !isAttacking;
        agent.enabled = !isAttacking;

        transform.position = nextPos;
        LookAtPosition(lookAtPos);

        if (!isAttacking)
        {
            TurnPropelers(false);
        }
    }

    public void PixelWall()
    {
        StartCoroutine(ShootPixelBullets());
    }

    private IEnumerator ShootPixelBullets()
    {
        // This local value hides the field of the same name. For example, wallDuration 3 over 30
        // columns spaces the columns 0.1 seconds apart.
        float timeBtwBullets = wallDuration / wallNumBullets;

        audioEntity.Play("wall");
        for (int i = 0; i < wallNumBullets; i++)
        {
            // The column position is random across the wall width and starts 5 units behind
            // firePoint.
            float pos = Random.Range(wallWidth * -.5f, wallWidth * .5f);
            Vector3 middlePoint = firePoint.position + (firePoint.right * pos) + (firePoint.forward * -5f);

            // Each column is its own coroutine, so columns overlap as their bullets trail out 0.15
            // seconds apart.
            StartCoroutine(ShootPixelBullet(middlePoint, firePoint.forward));

            yield return new WaitForSeconds(timeBtwBullets);
        }

        audioEntity.Stop("wall");

        // EndAttack runs as soon as the last column starts, so that column may still be firing.
        // The land marker appears 1.2 seconds later.
        Invoke("PlayLandMarker", 1.2f);
        EndAttack();
    }

    private void PlayLandMarker()
    {
        landMarkerPS.Play();
    }

    private IEnumerator ShootPixelBullet(Vector3 position, Vector3 direction)
    {
        for (int i = 0; i < wallPixelNumBullets; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(pixelBulletId);

            if (ds != null)
            {
                ds.gameObject.SetActive(true); //ACTIVATE
                ProjectileBehaviour proj = (ProjectileBehaviour)ds;
                // Pixel bullets use the fixed wallPixelBulletSpeed rather than the current bullet
                // speed.
                proj.Shoot(position, direction, wallPixelBulletSpeed, GetCurrentDamage(), false);
                proj.ChangeDeflectable(false);
            }

            yield return new WaitForSeconds(.15f);
        }
    }

    public void ShootBouncingBall()
    {
        int numBalls = secondPhase ? 2 : 1;
        audioEntity.Play("throwDroid");

        for (int i = 0; i < numBalls; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(ballId);

            // The cap is checked again for each ball, so a second-phase pair cannot push
            // currentBalls past maxBouncingBalls.
            if (ds != null && currentBalls < maxBouncingBalls)
            {
                ds.gameObject.SetActive(true); //ACTIVATE
                ProjectileBehaviour proj = (ProjectileBehaviour)ds;

                // The throw gets a whole-degree spread from -30 to 29 around firePoint.forward.
                Vector3 direction = Quaternion.AngleAxis(Random.Range(-30, 30), Vector3.up) * firePoint.forward;
                proj.Shoot(firePoint.position, direction, bouncingBallSpeed, GetCurrentDamage());
                proj.ChangeBounceWithWalls(true);
                currentBalls++;
            }
        }

        EndAttack();
    }

    public void Explode(Vector3 position, Vector3 forward)
    {
        // For example, 6 bullets give 30 degrees apart starting at -90, so the bullets cover -90
        // to 60 around forward. This makes a half fan facing along the wall's forward axis.
        float distBtwBullets = 180 / explosionNumBullets;
        float initialAngle = -90;
        audioEntity.Play("droidExplode", position);

        for (int i = 0; i < explosionNumBullets; i++)
        {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);

            if (ds != null)
            {
                ds.gameObject.SetActive(true); //ACTIVATE
                Vector3 direction = Quaternion.AngleAxis(initialAngle + (distBtwBullets * i), Vector3.up) * forward;
                ProjectileBehaviour proj = (ProjectileBehaviour)ds;
                proj.Shoot(position, direction, GetCurrentBulletSpeed(), GetCurrentDamage());
                proj.ChangeDeflectable(false);
            }
        }
    }

    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData)
    {
        DamageSource ds = eventData.DamageSource;
        Collider deflectorCollider = eventData.DeflectorCollider;

        // Only a player-sourced ball that touches this boss's own deflector takes part in the
        // roll.
        if (ballId == eventData.DamageSource.GetId() && deflectorCollider == deflector && ds.GetSource() == Source.Player)
        {
            ProjectileBehaviour proj = (ProjectileBehaviour)ds;

            if (proj.IsDeflectable())
            {
                //Player attacks the drone
                if (Random.Range(0, 100) < deflectPercent)
                {
                    // Integer Random.Range gives 0 to 99, so deflectPercent 20 succeeds 20 times
                    // in 100. The ball is sent back along its reversed path, turned from -90 to 89
                    // degrees, and becomes enemy-sourced.
                    Vector3 direction = -proj.GetDirection();
                    direction = Quaternion.AngleAxis(Random.Range(-90, 90), Vector3.up) * direction;

                    proj.Shoot(proj.GetPosition(), direction, bouncingBallSpeed, GetCurrentDamage());
                    proj.ChangeSource(Source.Enemy);

                    deflectPS.Play();
                    audioEntity.Play("deflect");
                }
                else
                {
                    // Each failed roll raises the chance, but only maxAmountOfDeflects times.
                    // Starting at 20 with a step of 10 and a limit of 3, the chance goes 30, 40,
                    // 50 and then stays at 50.
                    if (currDeflects < maxAmountOfDeflects)
                    {
                        currDeflects++;
                        deflectPercent += deflectPercInc;
                    }

                    // The ball's damage is replaced by droneDamage before it hits the boss, then
                    // the ball is destroyed.
                    proj.SetDamage(droneDamage);
                    ReceiveDamage(proj);
                    proj.Destroy();
                }
            }
        }

        // This is a separate check from the deflector one. Any ball touching a bouncing wall,
        // whatever its source, reflects about the wall's forward axis, becomes enemy-sourced and
        // sets off an Explode fan plus a pooled blow-up effect.
        if (ballId == eventData.DamageSource.GetId() && bouncingWalls.Contains(deflectorCollider))
        {
            ProjectileBehaviour proj = (ProjectileBehaviour)ds;
            Vector3 direction = Vector3.Reflect(proj.GetDirection(), deflectorCollider.transform.forward);
            proj.Shoot(proj.GetPosition(), direction, bouncingBallSpeed, GetCurrentDamage());
            proj.ChangeSource(Source.Enemy);

            Explode(proj.GetPosition(), deflectorCollider.transform.forward);
            ParticleSystem blowPS = RunManager.Instance.GetParticleManager().GetParticleSystem(droneBlowPSId);
            blowPS.transform.position = proj.GetPosition();
            blowPS.Play();
            audioEntity.Play("droidBounce", proj.GetPosition());                        
        }
    }

    private void OnProjectileDestroy(OnProjectileDestroy eventData)
    {
        // Only balls are counted. Lowering currentBalls lets DoRandomAttack and ShootBouncingBall
        // throw again.
        if(ballId == eventData.Projectile.GetId())
        {
            currentBalls--;
        }
    }
}
