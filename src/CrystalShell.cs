/*
 * Runs a boss that stays in place, and on a timer burrows, moves to a random spot near the room
 * center and resurfaces, while each frame it counts down to its next attack. Start registers two
 * extra pooled projectile templates and a particle pool, and subscribes to deflector and parry
 * events; OnDestroy removes both subscriptions. DoRandomAttack starts one of six coroutines, and
 * each of them ends its attack with EndAttack. Every few seconds the deflectable flag of live
 * bullets in two pools is flipped. Bullets that bounce off a wall collider are reflected as if the
 * wall were a circle centered on the world origin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Dorradex.Managers;

public class CrystalShell : Boss {

    #region VARIABLES
    /// <summary>
    /// Whether the boss is underground. Hide sets it, and HideBoss passes !hide, so each call flips
    /// it: the first call hides, the next one unhides.
    /// </summary>
    private bool hide;
    private int timeUnderground = 7;
    /// <summary>
    /// Grows by the frame time in CheckBulletDeflectable and goes back to 0 once it passes
    /// deflectableTime, so bullets flip every 5 seconds.
    /// </summary>
    private float deflectableTimer;
    private float deflectableTime = 5;

    /// <summary>
    /// Pool ids from DamageSource.GetId after Start registers the templates, used with
    /// GetDamageSource and DisableDamageSource.
    /// </summary>
    private int rotatingBulletId;
    private int bigBulletId;

    private int crystalPSid;

    /// <summary>
    /// Radius that ErantCircle passes to GetFloorPoint around the origin when it picks circle
    /// centers.
    /// </summary>
    private float circleRadius = 12;

    [Header("CRYSTAL SHELL")]
    [SerializeField] private float roomDiameter;
    [SerializeField] private GameObject rotatingBulletDS;
    [SerializeField] private GameObject waveBulletDS;
    [SerializeField] private GameObject bigBulletDS;
    /// <summary>
    /// OnDamageSourceDeflectorCollide only reflects bullets that hit this collider.
    /// </summary>
    [SerializeField] private Collider bouncingWall;
    /// <summary>
    /// Warning line shown during the aware phase of FastRealloc.
    /// </summary>
    [SerializeField] private LineRenderer lineRenderer;
    [SerializeField] private GameObject crystalPilar;

    [Header("EFFECTS")]
    [SerializeField] private ParticleSystem crystalCirclePS;
    [SerializeField] private ParticleSystem crystalCircleAlertPS;
    [SerializeField] private ParticleSystem appearAlertPS;
    [SerializeField] private ParticleSystem appearPS;
    [SerializeField] private ParticleSystem deathPS;
    [SerializeField] private GameObject crystalPsPrefab;
    #endregion

    #region ATTACKS VARIABLES

    // SPIN
    private int spinNumBullets;
    private float spinTime;
    private int spinNumDoor;
    private float spinSpeed;
    private float spinNumLines;
    /// <summary>
    /// Fixed layout for CreateLabyrinth: lines per direction, bullets per line, and seconds before
    /// the grid is cleared.
    /// </summary>
    private int labyrinthNumLines = 6;
    private int labyrinthNumBullets = 25;
    private float labyrinthDuration = 10;

    // FAST REALLOCS
    private int numReallocs;
    private float timeBtwReallocs;
    private float reallocAwareTime;
    private float reallocLineSpeed;

    // ERANT CIRCLES

    private int numErantCircles;
    private float timeBtwCircles;
    private int circleNumBullets;
    private float circleTimeExpand;
    private int circleMaxMoves;
    private float circleSpeed;
    
    // RINGS
    private int ringNumBullets;
    private int numRings;
    private float timeBtwRings;
    
    // BOUNCING BULLETS
    private int numBouncingLines;
    private float timeBtwBouncingLines;
    private int numBounces;

    // SPRIAL TRAP

    private float spiralTurns;
    private float spiralSpeed;
    private int spiralNumBullets;
    private float spiralBulletSpeed;
    private int spiralNumRandombullets;

    #endregion

    #region INITIALIZATION

    protected override void Awake() {
        base.Awake();

        // The boss does not walk here; HideBoss moves it with SetPosition.
        basicStats.canMove = false;
    }

    /// <summary>
    /// Reads the attack tuning from enemyData.variables at indices 0 to 25, in the same order as
    /// the field groups, so the data layout and these indices must change together. Counts are cast
    /// to int. spiralTurns also goes through an int cast, so a value of 2.7 becomes 2.
    /// </summary>
    protected override void GetStatsDataNormal() {
        base.GetStatsDataNormal();

        spinNumBullets          = (int) enemyData.variables[0];
        spinTime                = enemyData.variables[1];
        spinNumDoor             = (int) enemyData.variables[2];
        spinSpeed               = enemyData.variables[3];
        spinNumLines            = enemyData.variables[4];

        numReallocs             = (int) enemyData.variables[5];
        timeBtwReallocs         = enemyData.variables[6];
        reallocAwareTime        = enemyData.variables[7];
        reallocLineSpeed        = enemyData.variables[8];
        
        numErantCircles         = (int) enemyData.variables[9];
        timeBtwCircles          = enemyData.variables[10];
        circleNumBullets        = (int) enemyData.variables[11];
        circleTimeExpand        = enemyData.variables[12];
        circleMaxMoves          = (int)enemyData.variables[13];
        circleSpeed             = enemyData.variables[14];

        ringNumBullets          = (int) enemyData.variables[15];
        numRings                = (int) enemyData.variables[16];
        timeBtwRings            = enemyData.variables[17];
        
        numBouncingLines        = (int) enemyData.variables[18];
        timeBtwBouncingLines    = enemyData.variables[19];
        numBounces              = (int) enemyData.variables[20];

        spiralTurns             = (int) enemyData.variables[21];
        spiralSpeed             = enemyData.variables[22];
        spiralNumBullets        = (int) enemyData.variables[23];
        spiralBulletSpeed       = enemyData.variables[24];
        spiralNumRandombullets  = (int) enemyData.variables[25];
    }

    #endregion

    #region INIT BOSS

    protected override void Start() {
        base.Start();

        // Each template is created under entityRoot with zero active and life time and registered
        // as a pool. Its id is kept for the rotating and big-bullet attacks.
        var ds = GameObject.Instantiate(rotatingBulletDS, entityRoot).GetComponent<DamageSource>();
        ds.SetActiveTime(0);
        ds.SetLifeTime(0);
        RunManager.Instance.GetPoolManager().AddDamageSource(ds.gameObject, 15, true, -1);
        rotatingBulletId = ds.GetId();

        ds = GameObject.Instantiate(bigBulletDS, entityRoot).GetComponent<DamageSource>();
        ds.SetActiveTime(0);
        ds.SetLifeTime(0);
        RunManager.Instance.GetPoolManager().AddDamageSource(ds.gameObject, 50, true, -1);
        bigBulletId = ds.GetId();

        crystalPSid = RunManager.Instance.GetParticleManager().AddParticleSystem(crystalPsPrefab, 5, true, entityRoot);

        // These subscriptions are paired with the unsubscriptions in OnDestroy.
        eventBus.Subscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
        eventBus.Subscribe<OnPlayerParry>(OnPlayerParry);
    }

    public override void Init() {
        base.Init();

        appearPS.Play();
    }

    public override void EndSpawn() {
        base.EndSpawn();

        // HideBoss starts itself again at its end, so the burrow cycle repeats until the coroutine
        // is stopped along with the object.
        StartCoroutine(HideBoss());
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        eventBus.Unsubscribe<OnDamageSourceDeflectorCollide>(OnDamageSourceDeflectorCollide);
        eventBus.Unsubscribe<OnPlayerParry>(OnPlayerParry);
    }

    #endregion

    #region BEHAVIOUR

    /// <summary>
    /// The attack timer only counts down while no attack is running. On a frame where health has
    /// fallen to the second-phase threshold (maxHealth times secondPhasePercentage over 100),
    /// StartSecondPhase runs instead of an attack. The deflectable check runs every frame, during
    /// attacks too.
    /// </summary>
    protected override void UpdateBehaviour() {
        // Attack sequence
        if (!isAttacking) {
            float healthPercentage = basicStats.maxHealth * (secondPhasePercentage / 100);

            // Check if second Phase
            if (!secondPhase && basicStats.currentHealth <= healthPercentage) {
                StartSecondPhase();
            }
            // Next attack
            else {
                attackTimer -= Time.deltaTime;
                if (attackTimer <= 0)
                    DoRandomAttack();
            }
        }

        CheckBulletDeflectable();
    }

    /// <summary>
    /// Waits timeUnderground seconds, hides, and after 1 second moves the boss to a random point
    /// within 0.3 room diameters of the origin. Then it plays the alert effect, waits 1 second,
    /// plays the appear effect and sound, unhides, and starts over. With a roomDiameter of 40 the
    /// new spot is at most 12 units from the center.
    /// </summary>
    private IEnumerator HideBoss() {
        yield return new WaitForSeconds(timeUnderground);

        // Putting into ground
        Hide(!hide);
        yield return new WaitForSeconds(1);

        // Teleporting and putting out of ground
        Vector2 pos = UnityEngine.Random.insideUnitCircle * roomDiameter * .3f;
        SetPosition(new Vector3(pos.x, 0, pos.y));
        appearAlertPS.Play();
        yield return new WaitForSeconds(1);
        appearPS.Play();
        audioEntity.Play("spawn", transform.position);
        Hide(!hide);

        StartCoroutine(HideBoss());
    }

    /// <summary>
    /// Once more than deflectableTime seconds have passed, it enables the invert effect and flips
    /// IsDeflectable on each active bullet of the main pool and the rotating pool. Big bullets are
    /// left as they are. The ConvertAll cast expects every pool entry to be a ProjectileBehaviour.
    /// </summary>
    private void CheckBulletDeflectable() {
        deflectableTimer += Time.deltaTime;

        if (deflectableTimer > deflectableTime) {
            // Invert deflectable effect
            RunManager.Instance.GetEffectManager().EnableInvertEffect();

            // Normal attack
            List<ProjectileBehaviour> allDS = poolManager.GetAllDamageSources(damageSourceId).ConvertAll(d => (ProjectileBehaviour)d);
            foreach (var ds in allDS) {
                if (ds.gameObject.activeSelf) {
                    ds.ChangeDeflectable(!ds.IsDeflectable());
                }
            }

            // Rotating normal
            allDS = poolManager.GetAllDamageSources(rotatingBulletId).ConvertAll(d => (ProjectileBehaviour)d);
            foreach (var ds in allDS) {
                if (ds.gameObject.activeSelf) {
                    ds.ChangeDeflectable(!ds.IsDeflectable());
                }
            }

            deflectableTimer = 0;
        }
    }
    #endregion

    #region ATTACKS
    /// <summary>
    /// After the base call, it reads availableAttacks[currAttack] and returns early on an empty
    /// list. An attack type with no case starts nothing.
    /// </summary>
    protected override void DoRandomAttack() {
        base.DoRandomAttack();

        if (availableAttacks.Count <= 0) {
            return;
        }

        switch (availableAttacks[currAttack].attack) {
            case BossAttacks.cSpin:
                StartCoroutine(Spin());
                break;
            case BossAttacks.cFastRealloc:
                StartCoroutine(FastReallocs());
                break;
            case BossAttacks.cCircles:
                StartCoroutine(ErantCircles());
                break;
            case BossAttacks.cSpiral:
                StartCoroutine(SpiralTrap());
                break;
            case BossAttacks.cRings:
                StartCoroutine(CreateRings());
                break;
            case BossAttacks.cBouncingBullets:
                StartCoroutine(BouncingBullets());
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Plays the animation from its start on any layer. While hidden, the boss cannot take damage
    /// and its hitbox is off.
    /// </summary>
    private void Hide(bool state) {
        anim.Play(state ? "Hide" : "Unhide", -1, 0);
        hide = state;
        canReceiveDamage = !state;
        hitBox.enabled = !state;
    }

    #endregion

    #region OVERRIDES

    public override void KillEnemy(DamageSource ds) {
        base.KillEnemy(ds);

        deathPS.Play();
    }

    #endregion

    #region Attacks

    /// <summary>
    /// lineSpinTime is the time for one full turn at spinSpeed degrees per second. Lines start in
    /// alternating directions, and before line i+1 it waits lineSpinTime / spinNumLines * i. With
    /// spinSpeed 60 and 3 lines that is 6 s per turn, with waits of 0 s and 2 s. spinTime is
    /// counted after the last line starts, and then every rotating bullet is disabled.
    /// </summary>
    private IEnumerator Spin() {
        float lineSpinTime = 360 / spinSpeed;
        bool clockWise = UnityEngine.Random.value < 0.5f;
        crystalPilar.SetActive(true);

        for (int i = 0; i < spinNumLines; i++) {
            StartCoroutine(SpawnLine(clockWise));

            if (i < spinNumLines - 1) {
                yield return new WaitForSeconds(lineSpinTime / spinNumLines * i);
                clockWise = !clockWise;
            }
        }

        yield return new WaitForSeconds(spinTime);
        poolManager.DisableDamageSource(rotatingBulletId);
        EndAttack();
        crystalPilar.SetActive(false);
    }
    /// <summary>
    /// Spawns spinNumBullets bullets over about one second, spaced from the origin out to the room
    /// radius along transform.forward. With 20 bullets and a roomDiameter of 40, that is 1 unit and
    /// 0.05 s apart. The sign of SetSpeed follows clockWise. The door flag toggles after
    /// spinNumDoor + 1 bullets, because the increment happens before the comparison: with
    /// spinNumDoor 2, it toggles on every third bullet. Bullets are deflectable while door is
    /// false, and the first run starts at random.
    /// </summary>
    private IEnumerator SpawnLine(bool clockWise) {
        float bulletSpawnDuration = 1f / spinNumBullets;
        float bulletDist = roomDiameter * .5f / spinNumBullets;

        bool door = UnityEngine.Random.value < 0.5f;
        int currDoor = 0;

        for (int i = 0; i < spinNumBullets; i++) {

            DamageSource ds = poolManager.GetDamageSource(rotatingBulletId);

            if (ds != null) {
                ds.gameObject.SetActive(true);

                Vector3 bulletTarget = Vector3.zero + bulletDist * i * transform.forward;
                bulletTarget.y = 1;
                ProjectileBehaviour proj = ds as ProjectileBehaviour;
                proj.SetInitialPierce(true);
                proj.Shoot(bulletTarget, transform.forward, 0, GetCurrentDamage(), false);
                proj.ChangeDeflectable(!door);
                proj.SetSpeed(clockWise ? spinSpeed : -spinSpeed);

                if (++currDoor > spinNumDoor) {
                    currDoor = 0;
                    door = !door;
                }
            }

            yield return new WaitForSeconds(bulletSpawnDuration);
        }
    }

    /// <summary>
    /// Starts numReallocs overlapping FastRealloc coroutines, timeBtwReallocs apart. Only the last
    /// one calls EndAttack, so with numReallocs of 0 EndAttack is not called here.
    /// </summary>
    private IEnumerator FastReallocs() {
        for (int i = 0; i < numReallocs; i++) {
            StartCoroutine(FastRealloc(i == numReallocs - 1));
            yield return new WaitForSeconds(timeBtwReallocs);
        }
    }
    /// <summary>
    /// The wall starts on the room edge and aims at a random point 8 units from target. The warning
    /// line shows for reallocAwareTime, then the wall fires. One second later the whole big-bullet
    /// pool is disabled, which also clears walls from reallocs that are still running.
    /// </summary>
    private IEnumerator FastRealloc(bool lastRealloc) {
        Vector3 startPoint = RandomPointOnCircleEdge(roomDiameter * 0.5f);
        startPoint.y = 1;
        Vector3 endPoint = RandomPointOnCircleEdge(8) + target;
        endPoint.y = 1;
        Vector3 direction = (endPoint - startPoint).normalized;

        audioEntity.Play("laser");

        ReallocAware(startPoint, direction);
        yield return new WaitForSeconds(reallocAwareTime);
        ReallocStart(startPoint, direction);
        yield return new WaitForSeconds(1);

        poolManager.DisableDamageSource(bigBulletId);

        if (lastRealloc) {
            EndAttack();
        }
    }
    /// <summary>
    /// The warning line runs one room diameter from the start point along the firing direction.
    /// </summary>
    private void ReallocAware(Vector3 startPoint, Vector3 direction) {
        lineRenderer.gameObject.SetActive(true);
        lineRenderer.SetPosition(0, startPoint);
        lineRenderer.SetPosition(1, startPoint + direction * roomDiameter);
    }
    /// <summary>
    /// Builds 5 rows of 20 slots, roomDiameter / 20 apart, along the horizontal perpendicular from
    /// Cross. startPoint is shifted half a diameter so each row is centered on it. Slots 10 and 11
    /// are skipped, leaving a two-slot gap to pass through. With a roomDiameter of 40, the slots
    /// sit at -20 + 2i and the gap at 0 and 2. Rows trail 5 units apart behind the front along
    /// -direction.
    /// </summary>
    private void ReallocStart(Vector3 startPoint, Vector3 direction) {
        lineRenderer.gameObject.SetActive(false);

        float numBullets = 20;
        float numLines = 5;
        float bulletDist = roomDiameter / numBullets;
        int numBulletsGap = (int)(numBullets * .5f);
        Vector3 dir = Vector3.Cross(direction, Vector3.up);
        startPoint = startPoint - roomDiameter * .5f * dir;

        for (int j = 0; j < numLines; j++) {
            for (int i = 0; i < numBullets; i++) {
                if (i == numBulletsGap || i == numBulletsGap + 1) continue;

                DamageSource ds = poolManager.GetDamageSource(bigBulletId);

                if (ds != null) {
                    ds.SetLifeTime(0);
                    ds.SetActiveTime(0);
                    ds.gameObject.SetActive(true);

                    Vector3 bulletTarget = startPoint + bulletDist * i * dir + (5 * j) * -direction;
                    bulletTarget.y = 1;
                    ProjectileBehaviour proj = ds as ProjectileBehaviour;
                    proj.Shoot(bulletTarget, direction, reallocLineSpeed, GetCurrentDamage(), true);
                    proj.ChangeObstacleCollision(false);
                    proj.ChangeDeflectable(false);
                }
            }
        }
    }

    /// <summary>
    /// Starts overlapping circles timeBtwCircles apart. Only the last one calls EndAttack.
    /// </summary>
    private IEnumerator ErantCircles() {
        for (int i = 0; i < numErantCircles; i++) {
            StartCoroutine(ErantCircle(i == numErantCircles - 1));
            yield return new WaitForSeconds(timeBtwCircles);
        }
    }
    /// <summary>
    /// A temporary center object holds the bullets as children, so moving the center moves the
    /// whole ring. The center is placed with GetFloorPoint around the origin, and the crystal
    /// effect and sound play there.
    /// </summary>
    private IEnumerator ErantCircle(bool lastCircle) {
        GameObject center = new GameObject("ErantCircle");
        center.transform.SetParent(entityRoot);
        center.transform.position = WorldManager.Instance.GetFloorPoint(Vector3.zero, circleRadius, true);

        List<ProjectileBehaviour> circleBullets = new List<ProjectileBehaviour>();

        // Crystal ps
        var ps = RunManager.Instance.GetParticleManager().GetParticleSystem(crystalPSid);
        ps.transform.position = center.transform.position;
        ps.Play();
        audioEntity.Play("crystalBreak", ps.transform.position); 

        // Shotgun
        yield return new WaitForSeconds(.5f);
        // Places circleNumBullets bullets 1 unit around the center, evenly spread from
        // firePoint.forward. Each faces inward (-dir) at speed 0, which sets up the direction
        // flips in ExpandCircle.
        float angle = 360f / circleNumBullets;
        for (int i = 0; i < circleNumBullets; i++) {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);

            if (ds != null) {
                ds.SetLifeTime(0);
                ds.SetActiveTime(0);
                ds.gameObject.SetActive(true);
                ds.transform.SetParent(center.transform);

                Vector3 dir = Quaternion.AngleAxis(angle * i, Vector3.up) * firePoint.forward;
                Vector3 pos = center.transform.position + dir * 1f;
                pos.y = 1;

                ProjectileBehaviour proj = ds as ProjectileBehaviour;
                proj.ChangeObstacleCollision(false);
                proj.Shoot(pos, -dir, 0, GetCurrentDamage(), true);
                circleBullets.Add(proj);
            }
        }

        yield return new WaitForSeconds(1);

        // Move the center
        int counter = 0;
        Vector3 centerTarget = center.transform.position;
        while (counter < circleMaxMoves) {
            // Measured before the move, in the horizontal plane, so the center glides toward
            // centerTarget at circleSpeed units per second and the arrival test uses the distance
            // before the step.
            Vector3 dir = centerTarget - center.transform.position;
            dir.y = 0;
            center.transform.position += circleSpeed * Time.deltaTime * dir.normalized;

            // The first pass triggers at once because centerTarget starts equal to the center position;
            // afterwards the center glides to each new floor point.
            if (dir.magnitude < .2f) {
                // Expand
                ExpandCircle(center, circleBullets);
                // The two expand and stop pairs undo each other. The first expand flips the inward
                // direction outward, the stop keeps it, and the second expand flips it back
                // inward, so the ring grows and then shrinks. Only the first stop flips
                // deflectable.
                yield return new WaitForSeconds(circleTimeExpand);

                // Stop 
                StopCircle(center, circleBullets, true);
                yield return new WaitForSeconds(.5f);

                // Expand
                ExpandCircle(center, circleBullets);
                yield return new WaitForSeconds(circleTimeExpand);

                // Stop 
                StopCircle(center, circleBullets, false);

                // Next point
                centerTarget = WorldManager.Instance.GetFloorPoint(Vector3.zero, circleRadius, true); ;
                // The loop ends after circleMaxMoves arrivals, and each arrival picks a new floor
                // point.
                counter++;
            }

            // One movement step per frame.
            yield return null;
        }

        DestroyCircle(center, circleBullets);

        if (lastCircle) {
            EndAttack();
        }
    }
    /// <summary>
    /// Re-shoots at bullet speed with the stored direction reversed. Bullets that have left the
    /// center or whose source is no longer Enemy are skipped.
    /// </summary>
    private void ExpandCircle(GameObject center, List<ProjectileBehaviour> circleBullets) {
        foreach (var bullet in circleBullets) {
            if (bullet.transform.parent == center.transform && bullet.GetSource() == Source.Enemy) {
                bullet.Shoot(bullet.GetPosition(), bullet.GetDirection() * -1, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
            }
        }
    }
    /// <summary>
    /// Re-shoots at speed 0 and keeps the direction, so the next ExpandCircle reverses it.
    /// </summary>
    private void StopCircle(GameObject center, List<ProjectileBehaviour> circleBullets, bool changeDeflectable) {
        foreach (var bullet in circleBullets) {
            if (bullet.transform.parent == center.transform && bullet.GetSource() == Source.Enemy) {
                bullet.Shoot(bullet.GetPosition(), bullet.GetDirection(), 0, GetCurrentDamage(), true);

                if (changeDeflectable) {
                    bullet.ChangeDeflectable(!bullet.IsDeflectable());
                }
            }
        }
    }
    /// <summary>
    /// Bullets are moved back under entityRoot before Destroy(center). Destroying a parent in Unity
    /// also destroys its children, so this keeps the pooled bullets alive.
    /// </summary>
    private void DestroyCircle(GameObject center, List<ProjectileBehaviour> circleBullets) {
        foreach (var bullet in circleBullets) {
            if (bullet.transform.parent == center.transform) {
                bullet.transform.SetParent(entityRoot);
                bullet.Disable();
            }
        }
        Destroy(center);
    }

    /// <summary>
    /// After a 1.5 s alert, it fires numRings rings that alternate deflectable, starting with
    /// non-deflectable. The wait also follows the last ring, before EndAttack.
    /// </summary>
    private IEnumerator CreateRings() {
        bool deflectable = false;

        crystalCircleAlertPS.Play();
        yield return new WaitForSeconds(1.5f);

        for (int i = 0; i < numRings; i++) {
            CreateRing(deflectable);
            deflectable = !deflectable;
            yield return new WaitForSeconds(timeBtwRings);
        }
        EndAttack();
    }
    /// <summary>
    /// Bullets are angle degrees apart, and the whole ring is rotated by a random whole degree from
    /// 0 to 359, since the int overload of Random.Range excludes its maximum. Twelve bullets gives
    /// 30 degrees between them. Pooled entries that are not projectiles are skipped, and each
    /// bullet lives 6 s.
    /// </summary>
    private void CreateRing(bool deflectable) {
        float angle = 360f / ringNumBullets;
        float rand = UnityEngine.Random.Range(0, 360);

        crystalCirclePS.Play();
        for (int i = 0; i < ringNumBullets; i++) {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);

            if (ds != null && ds.GetDamageType() == DamageType.Projectile) {
                ds.SetLifeTime(6);
                ds.SetActiveTime(6);
                ds.gameObject.SetActive(true);

                Vector3 dir = Quaternion.AngleAxis(rand + angle * i, Vector3.up) * firePoint.forward;
                ProjectileBehaviour proj = ds as ProjectileBehaviour;
                proj.Shoot(firePoint.position, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
                proj.ChangeDeflectable(deflectable);
            }
        }
    }

    /// <summary>
    /// EndAttack runs right after the last line starts, while that line may still be spawning.
    /// </summary>
    private IEnumerator BouncingBullets() {
        for (int i = 0; i < numBouncingLines; i++) {
            StartCoroutine(CreateBouncingLine());
            yield return new WaitForSeconds(timeBtwBouncingLines);
        }
        EndAttack();
    }
    /// <summary>
    /// The origin lies 0.4 room diameters from the center and aims at target. The int Random.Range
    /// gives 2 to 4 bullets, 0.1 s apart on the same path, so they trail one another. For rolls of
    /// 50 to 99 the whole line is made non-deflectable; otherwise each bullet keeps its pooled
    /// flag.
    /// </summary>
    private IEnumerator CreateBouncingLine() {
        Vector3 origin = RandomPointOnCircleEdge(roomDiameter * .4f);
        origin.y = 1;
        Vector3 direction = (target - origin).normalized;

        int numBullets = UnityEngine.Random.Range(2, 5);
        int deflectableRand = UnityEngine.Random.Range(0, 100);

        for (int i = 0; i < numBullets; i++) {
            DamageSource ds = poolManager.GetDamageSource(damageSourceId);

            if (ds != null) {
                ds.SetLifeTime(0);
                ds.SetActiveTime(0);
                ds.gameObject.SetActive(true);

                ProjectileBehaviour proj = ds as ProjectileBehaviour;
                proj.Shoot(origin, direction, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
                proj.ChangeObstacleCollision(false);
                proj.ChangeBounceWithWalls(true);

                if (deflectableRand >= 50) {
                    proj.ChangeDeflectable(false);
                }
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Normalizing the point from insideUnitCircle puts it on the edge of the circle of the given
    /// radius, on the floor plane.
    /// </summary>
    private Vector3 RandomPointOnCircleEdge(float radius) {
        var point = UnityEngine.Random.insideUnitCircle.normalized * radius;
        return new Vector3(point.x, 0, point.y);
    }

    /// <summary>
    /// Acts only on main-pool bullets with source Enemy that hit bouncingWall and are set to
    /// bounce. A bullet is destroyed once GetWallBounces exceeds numBounces. Otherwise it is
    /// reflected about the normal from the bullet toward the origin, treating the wall as a circle
    /// around the center, and shot again at the current bullet speed.
    /// </summary>
    private void OnDamageSourceDeflectorCollide(OnDamageSourceDeflectorCollide eventData) {
        if (damageSourceId == eventData.DamageSource.GetId() &&
            eventData.DeflectorCollider == bouncingWall &&
            eventData.DamageSource.GetSource() == Source.Enemy) {

            ProjectileBehaviour proj = eventData.DamageSource as ProjectileBehaviour;
            if (proj.IsBouncingWithWalls()) {

                if (proj.GetWallBounces() > numBounces) {
                    proj.Destroy();
                    return;
                }

                Vector3 wallNormal = (Vector3.zero - proj.GetPosition()).normalized;
                Vector3 newDir = Vector3.Reflect(proj.GetDirection(), wallNormal);
                proj.Shoot(proj.GetPosition(), newDir, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
            }
        }
    }

    /// <summary>
    /// A parried main-pool bullet stops bouncing and collides with obstacles again.
    /// </summary>
    private void OnPlayerParry(OnPlayerParry eventData) {
        if (damageSourceId == eventData.DamageSource.GetId()) {
            ProjectileBehaviour proj = eventData.DamageSource as ProjectileBehaviour;
            proj.ChangeBounceWithWalls(false);
            proj.ChangeObstacleCollision(true);
        }
    }

    /// <summary>
    /// Runs alongside StartSpiral. That spiral lasts 360 / spiralSpeed * spiralTurns seconds, and
    /// the random bullets are spread over the same time. With spiralSpeed 90, 2 turns and 16
    /// bullets, that is 8 s with one bullet every 0.5 s. Each flies from a floor point within 0.6
    /// room diameters toward the origin. Its lifetime assumes spiralBulletSpeed over 1.1 diameters,
    /// though it is shot at GetCurrentBulletSpeed.
    /// </summary>
    private IEnumerator SpiralTrap() {
        float timeBtwBullets = 360 / spiralSpeed * spiralTurns / spiralNumRandombullets;
        float bulletTime = (roomDiameter * 1.1f) / spiralBulletSpeed;

        StartCoroutine(StartSpiral());

        for (int i = 0; i < spiralNumRandombullets; i++) {

            DamageSource ds = poolManager.GetDamageSource(damageSourceId);

            if (ds != null && ds.GetDamageType() == DamageType.Projectile) {
                ds.SetLifeTime(bulletTime);
                ds.SetActiveTime(bulletTime);
                ds.gameObject.SetActive(true);

                Vector3 pos = WorldManager.Instance.GetFloorPoint(Vector3.zero, roomDiameter * .6f, true);
                pos.y = firePoint.position.y;
                Vector3 dir = Vector3.zero - pos;
                dir.y = 0;
                ProjectileBehaviour proj = ds as ProjectileBehaviour;
                proj.Shoot(pos, dir, GetCurrentBulletSpeed(), GetCurrentDamage(), true);
                proj.ChangeObstacleCollision(false);
            }
            yield return new WaitForSeconds(timeBtwBullets);
        }
        EndAttack();
    }
    /// <summary>
    /// Each step fires one bullet from a circle 0.6 room diameters from the origin, toward the
    /// origin. The spawn angle advances angle degrees per step, so it sweeps one turn every 360 /
    /// spiralSpeed seconds. Lifetime is that radius over spiralBulletSpeed, so a bullet expires
    /// around the center. With a diameter of 40 and a speed of 8, that is 24 units and 3 s.
    /// </summary>
    private IEnumerator StartSpiral() {
        float timeBtwBullets = 360 / spiralSpeed / spiralNumBullets;
        float angle = 360f / spiralNumBullets;
        float bulletTime = (roomDiameter * .6f) / spiralBulletSpeed;

        for (int i = 0; i < spiralTurns; i++) {
            for (int j = 0; j < spiralNumBullets; j++) {
                DamageSource ds = poolManager.GetDamageSource(damageSourceId);

                if (ds != null && ds.GetDamageType() == DamageType.Projectile) {
                    ds.SetLifeTime(bulletTime);
                    ds.SetActiveTime(bulletTime);
                    ds.gameObject.SetActive(true);

                    Vector3 spawnPos = Quaternion.AngleAxis(angle * j, Vector3.up) * firePoint.forward;
                    // spawnPos becomes a spawn position on a circle of 0.6 room diameter; its y is then
                    // replaced with the fire height.
                    spawnPos *= roomDiameter * .6f;
                    spawnPos.y = firePoint.position.y;

                    Vector3 inwardDir = Vector3.zero - spawnPos;
                    inwardDir.y = 0;
                    ProjectileBehaviour proj = ds as ProjectileBehaviour;
                    proj.Shoot(spawnPos, inwardDir, spiralBulletSpeed, GetCurrentDamage(), true);
                    proj.ChangeDeflectable(false);
                    proj.ChangeObstacleCollision(false);

                }
                yield return new WaitForSeconds(timeBtwBullets);

            }
        }
    }

    /// <summary>
    /// Lays a square of stationary bullets, one room diameter wide and centered on the origin:
    /// labyrinthNumLines lines of labyrinthNumBullets each, 1.6 and about 6.67 units apart for a
    /// diameter of 40. After labyrinthDuration the entire main pool is disabled.
    /// </summary>
    private IEnumerator CreateLabyrinth() {
        Vector3 horDir = transform.right;
        Vector3 verDir = transform.forward;
        Vector3 startPos = roomDiameter * .5f * -horDir + roomDiameter * .5f * -verDir;
        float bulletDist = roomDiameter / labyrinthNumBullets;
        float lineDist = roomDiameter / labyrinthNumLines;
        // Integer division, so 25 / 6 gives 4.
        float lineBreak = labyrinthNumBullets / labyrinthNumLines;
        for (int j = 0; j < 2; j++) {
            for (int i = 0; i < labyrinthNumLines; i++) {
                Vector3 lineStart = lineDist * i * horDir;
                bool deflectable = UnityEngine.Random.value < 0.5f;
                for (int k = 0; k < labyrinthNumBullets; k++) {
                    DamageSource ds = poolManager.GetDamageSource(damageSourceId);

                    if (ds != null) {
                        ds.gameObject.SetActive(true);

                        Vector3 pos = startPos + lineStart + bulletDist * k * verDir;
                        pos.y = 1;
                        ProjectileBehaviour proj = ds as ProjectileBehaviour;
                        proj.Shoot(pos, Vector3.zero, 0, GetCurrentDamage(), false);
                        proj.ChangeObstacleCollision(false);
                        proj.ChangeDeflectable(deflectable);
                        proj.SetLifeTime(0);
                        proj.SetActiveTime(0);
                    }

                    // The flip comes after the spawn. k = 0 gets the random starting flag, and
                    // later bullets come in runs of 4 that alternate.
                    if (k % lineBreak == 0) {
                        deflectable = !deflectable;
                    }
                }
            }

            // Right angle
            Vector3 old = horDir;
            // Swapping the axes lays the second set of lines at right angles. startPos stays the
            // same corner, because it is symmetric in both directions.
            horDir = verDir;
            verDir = old;
        }
        yield return new WaitForSeconds(labyrinthDuration);
        poolManager.DisableDamageSource(damageSourceId);
        EndAttack();
    }

    #endregion
}
