/*
 * Runs a boss room. Create arms the cutscene trigger and subscribes to cutscene and wave events. A
 * matching trigger starts a coroutine that closes the way back, moves the camera, spawns the boss
 * and starts the music and the battle. When the waves finish, the boss bar is cleared and a Virus
 * reward spawns; picking a reward after the boss dies shows the exit pod.
 */
using System.Collections;
using Dorradex.Managers;
using UnityEngine;

public class BossRoomController : RoomController {
    protected PlayerBehaviour player;
    protected LevelCamera levelCamera;

    [Header("BOSS ROOM")]
    [SerializeField]
    protected Boss boss;

    [SerializeField]
    protected float bossSpawnDuration;

    [SerializeField]
    protected GameObject exitPod;

    [SerializeField]
    protected Collider oneWayCollider;

    [SerializeField]
    protected Collider cutsceneTrigger;

    [SerializeField]
    protected Transform cutsceneWaypoint;

    protected override void Awake() {
        base.Awake();

        roomType = RoomType.BOSS;

        // Player and camera are cached once here; derived rooms read player for distance checks
        // and positions.
        player = RunManager.Instance.GetActivePlayer();
        levelCamera = RunManager.Instance.GetLevelCamera();
    }

    public override void Create(int difficulty) {
        base.Create(difficulty);

        if (cutsceneTrigger)
            cutsceneTrigger.gameObject.SetActive(true);

        eventBus.Subscribe<OnCutsceneTriggered>(OnCutsceneTriggered);
        eventBus.Subscribe<OnWavesFinished>(OnWavesFinished);
    }

    protected override void OnRoomUnloaded(OnRoomUnloaded eventData) {
        base.OnRoomUnloaded(eventData);

        eventBus.Unsubscribe<OnCutsceneTriggered>(OnCutsceneTriggered);
        eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
    }

    private void OnCutsceneTriggered(OnCutsceneTriggered eventData) {
        // The collider reference is compared, so trigger events from other rooms' colliders are
        // ignored.
        if (eventData.Trigger == cutsceneTrigger)
            StartCoroutine(StartBossBattleCutscene());
    }

    protected virtual IEnumerator StartBossBattleCutscene() {
        if (oneWayCollider)
            oneWayCollider.gameObject.SetActive(true);

        eventBus.Publish<OnCutsceneStarted>(new OnCutsceneStarted());
        levelCamera.SetNewWaypoint(cutsceneWaypoint, 2f);

        boss.Init();
        // boss.EndSpawn waits bossSpawnDuration seconds, a value set per room in the inspector.
        yield return new WaitForSeconds(bossSpawnDuration);

        boss.EndSpawn();
        AppController.Instance.GetSoundtrackManager().PlayBossSong();

        levelCamera.SetCameraType(CameraMode.Follow);
        // Raises the follow camera by 4 units for the fight; EndBossBattleCutscene undoes this
        // with ResetCameraOffset.
        levelCamera.IncreaseFollowOffset(new Vector3(0, 4, 0));

        eventBus.Publish<OnCutsceneFinished>(new OnCutsceneFinished());
        eventBus.Publish<OnBossBattleStarted>(new OnBossBattleStarted(boss.GetEnemyType()));
    }

    protected override void OnWavesFinished(OnWavesFinished eventData) {
        RunManager.Instance.GetUIManager().GetHudUI().RemoveBossesFromBar();
        StartCoroutine(EndBossBattleCutscene());
    }

    protected virtual IEnumerator EndBossBattleCutscene() {
        // Waits one frame before the reward is spawned.
        yield return null;
        SpawnReward();
        RunManager.Instance.GetLevelCamera().ResetCameraOffset();
    }

    protected override void SpawnReward() {
        var rewardSpawnPosition = WorldManager.Instance.GetFloorPoint(RunManager.Instance.GetActivePlayer().GetPosition(), 3f, false, true);
        // A floor point is taken from the player's position with a 3f argument, then its height is
        // fixed at 1.
        rewardSpawnPosition.y = 1f;

        RunManager.Instance.CreateReward(RewardItemType.Virus, rewardSpawnPosition);
        eventBus.Publish<OnRewardSpawned>(new OnRewardSpawned(rewardSpawnPosition));
    }

    protected override void OnRewardItemPicked(OnRewardItemPicked eventData) {
        // Only a dead boss opens the exit, so rewards picked up mid-fight do nothing. This
        // override replaces the base logic that calls the pet.
        if (boss.GetCurrentHealth() <= 0.0f && exitPod != null)
            exitPod.SetActive(true);
    }
}
