/*
 * Runs a dodge trial in a factory room. When its cutscene trigger fires, walls rise and the camera
 * pulls back. The battery is hidden and pooled bullets fire from wall pistons in looping patterns.
 * Surviving timeToSurvive seconds without a hit lowers the walls, shows the battery and starts the
 * guardian's success dialog. A hit stops the attacks. It gets a retry dialog until maxTries hits
 * are reached, then the fail dialog, with the battery hidden and the walls lowered. The bullet
 * type is registered with the pool in Create.
 */
using Dorradex.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class W3Quest01RoomController : RoomController
{
    [SerializeField] private int maxTries = 3;

    /// <summary>
    /// Seconds between pattern groups and between steps, then bullet speed and damage passed to
    /// every shot.
    /// </summary>
    private const float timeBtwAttacks = 2.25f;
    private const float timeBtwShoot = 0.3f;
    private const float bulletSpeed = 6.5f;
    private const float bulletDamage = 1f;

    private float timer;
    private PlayerBehaviour player;
    private LevelCamera levelCamera;
    /// <summary>
    /// Gates both the survival timer in Update and the hit handler; completion and failure both
    /// clear it.
    /// </summary>
    private bool dodgeStarted;
    private int bulletId;
    /// <summary>
    /// Counts failed attempts; nothing in this class resets it, so failures add up over the room's
    /// life.
    /// </summary>
    private int tries;

    [Header("W3 QUEST 01")]
    [SerializeField] private FactoryGuardian factoryGuardian;
    [SerializeField] private Transform doorPosition;
    [SerializeField] private GameObject door;
    [SerializeField] private List<Pistons> wallPistons;
    [SerializeField] private List<Patterns> wallAttacks;
    [SerializeField] private GameObject walls;
    [SerializeField] private GameObject bulletDS;
    [SerializeField] private float timeToSurvive;
    [SerializeField] private float wallDistance;
    [SerializeField] private float wallSpeed;
    [SerializeField] private GameObject battery;
    [SerializeField] protected Collider cutsceneTrigger;
    [SerializeField] protected Transform cutsceneWaypoint;

    protected override void Awake()
    {
        base.Awake();

        roomType = RoomType.QUEST;

        player = RunManager.Instance.GetActivePlayer();
        levelCamera = RunManager.Instance.GetLevelCamera();
    }   

    protected void Update()
    {
        if(dodgeStarted)
        {
            timer += Time.deltaTime;

            if(timer >= timeToSurvive)
            {
                // Stops the endless StartWallsAttacks loop. CompleteDodgeBattle clears
                // dodgeStarted before its first yield, so later frames don't start it again.
                StopAllCoroutines();
                StartCoroutine(CompleteDodgeBattle());
            }
        }
    }

    public override void Create(int difficulty)
    {
        base.Create(difficulty);

        // One bullet is instantiated and handed to the pool; bulletId is the key ShootBullet later
        // uses to fetch copies.
        DamageSource source = Instantiate(bulletDS, WorldManager.Instance.GetEnemyRoot()).GetComponent<DamageSource>();
        source.SetSize(2f);
        RunManager.Instance.GetPoolManager().AddDamageSource(source.gameObject, 20);
        bulletId = source.GetId();

        // Subscribed on Create and removed on room unload instead of in Awake/OnDestroy.
        eventBus.Subscribe<OnPlayerHit>(OnPlayerHit);
        eventBus.Subscribe<OnCutsceneTriggered>(OnCutsceneTriggered);
    }

    protected override void OnRoomUnloaded(OnRoomUnloaded eventData)
    {
        base.OnRoomUnloaded(eventData);

        eventBus.Unsubscribe<OnPlayerHit>(OnPlayerHit);
        eventBus.Unsubscribe<OnCutsceneTriggered>(OnCutsceneTriggered);
    }

    private void OnCutsceneTriggered(OnCutsceneTriggered eventData)
    {
        if (eventData.Trigger == cutsceneTrigger)
        {
            StartCoroutine(StartDodgeBattleCutscene());
        }
    }

    private void OnPlayerHit(OnPlayerHit eventData)
    {
        if(dodgeStarted)
        {
            // Stopping every coroutine also ends the wall attacks before the failure is handled.
            StopAllCoroutines();
            FailDodgeBattle();
        }
    }

    private IEnumerator SetWalls(bool state)
    {
        // Moves relative to the current position, up for true and down for false, so raising and
        // lowering must alternate to return to the start.
        Vector3 finalPoint = state ? walls.transform.position + walls.transform.up * wallDistance : walls.transform.position + -walls.transform.up * wallDistance;

        while ((finalPoint - walls.transform.position).magnitude > 0.5f)
        {
            walls.transform.position = Vector3.MoveTowards(walls.transform.position, finalPoint, Time.deltaTime * wallSpeed);
            yield return null;
        }

        // Raising walls calls OpenDoor(false), which shows the door; lowering hides it again.
        OpenDoor(!state);  
    }

    private IEnumerator StartDodgeBattleCutscene()
    {
        eventBus.Publish(new OnCutsceneStarted());

        levelCamera.SetNewWaypoint(cutsceneWaypoint, 2f);

        yield return StartCoroutine(SetWalls(true));

        levelCamera.SetCameraType(CameraMode.Follow);
        levelCamera.IncreaseFollowOffset(new Vector3(0, 4, 0));

        // The battery's parent stays hidden for the whole trial.
        battery.transform.parent.gameObject.SetActive(false);

        StartDodgeTest();

        eventBus.Publish(new OnCutsceneFinished());
    }

    private IEnumerator CompleteDodgeBattle()
    {
        dodgeStarted = false;

        eventBus.Publish(new DestroyAllBullets());

        battery.transform.parent.gameObject.SetActive(true);

        yield return StartCoroutine(SetWalls(false));

        factoryGuardian.StartSuccessDialog();

        levelCamera.ResetCameraOffset();
    }

    private void FailDodgeBattle()
    {
        dodgeStarted = false;

        eventBus.Publish(new DestroyAllBullets());

        // With maxTries 3, the first two hits give a retry dialog and the third fails. On a retry
        // the walls stay up and nothing here restarts the test; StartDodgeTest is public for that.
        tries++;

        if (tries < maxTries)
        {
            factoryGuardian.StartRetryDialog();
            return;
        }

        battery.transform.parent.gameObject.SetActive(true);

        // The parent is shown again but the battery itself is hidden, so a failed trial shows no
        // battery.
        battery.SetActive(false);
        factoryGuardian.StartFailDialog();

        StartCoroutine(SetWalls(false));

        levelCamera.ResetCameraOffset();
    }

    public bool PlayerHasMoreTries()
    {
        return tries < maxTries;
    }

    public void OpenDoor(bool newState)
    {
        // Inverted: true hides the door object, false shows it.
        door.SetActive(!newState);
    }

    public void StartDodgeTest()
    {
        StartCoroutine(StartWallsAttacks());
        // The coroutine runs to its first yield at once, so the first group of bullets fires
        // before the timer resets.
        dodgeStarted = true;
        timer = 0f;
    }

    /// <summary>
    /// Each cycle plays every pattern in order. A step fires its listed pistons on the first
    /// numWalls walls, with timeBtwShoot between steps and timeBtwAttacks between patterns. After
    /// each full cycle one more wall joins, up to all of them. With two walls, cycle one uses wall
    /// 0 and later cycles use both. It loops until StopAllCoroutines.
    /// </summary>
    private IEnumerator StartWallsAttacks()
    {
        int numWalls = 1;

        while (true)
        {
            for (int i = 0; i < wallAttacks.Count; i++)
            {
                for (int j = 0; j < wallAttacks[i].pattern.Count; j++)
                {
                    for (int a = 0; a < wallAttacks[i].pattern[j].pistonsId.Count; a++)
                    {
                        for (int b = 0; b < numWalls; b++)
                        {
                            int pistonId = wallAttacks[i].pattern[j].pistonsId[a];
                            // Each piston id must be a valid index on every wall in use.
                            Transform toShoot = wallPistons[b].pistons[pistonId];
                            ShootBullet(toShoot.position, toShoot.forward);
                        }
                    }
                    yield return new WaitForSeconds(timeBtwShoot);
                }
                yield return new WaitForSeconds(timeBtwAttacks);
            }

            if (numWalls < wallPistons.Count)
            {
                numWalls++;
            }

        }
    }

    private void ShootBullet(Vector3 position, Vector3 direction)
    {
        ProjectileBehaviour bullet = (ProjectileBehaviour) RunManager.Instance.GetPoolManager().GetDamageSource(bulletId);

        // When the pool returns nothing, that shot is skipped.
        if (bullet != null)
        {
            bullet.gameObject.SetActive(true);
            bullet.Shoot(position, direction, bulletSpeed, bulletDamage, true);
            // Every trial bullet is set non-deflectable after firing.
            bullet.ChangeDeflectable(false);
        }
    }

    [System.Serializable]
    private struct Pistons
    {
        public List<Transform> pistons;
    }

    [System.Serializable]
    private struct Patterns
    {
        public List<PistonGroups> pattern;
    }

    [System.Serializable]
    private struct PistonGroups
    {
        public List<int> pistonsId;
    }
}
