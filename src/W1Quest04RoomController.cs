/*
 * Quest room where StartFishermanFight, not a trigger, starts the boss fight. The screen fades,
 * dialogs switch off, a wall closes and the player moves to the room's position before two bosses
 * spawn. When the waves end, the player returns to the saved spot, the wall opens and the
 * fisherman's rescue dialog plays. On room start, characters whose quests are complete are hidden.
 */
using System.Collections;
using Dorradex.Managers;
using UnityEngine;

public class W1Quest04RoomController : BossRoomController {
    ProgressionManager progression;

    [Header("W1 QUEST 04")]
    [SerializeField]
    TheJailor jailor;

    [SerializeField]
    PrisionerRobot prisionerRobot;

    [SerializeField]
    EggFishermanJailed fisherman;

    [SerializeField]
    Boss secondBastion;

    [SerializeField]
    GameObject wall;

    Vector3 jailorPosition;

    protected override void Awake() {
        base.Awake();

        // Subscribed in Awake and removed in OnDestroy, so, unlike the subscriptions made in
        // Create, it lasts for the whole lifetime of the object.
        eventBus.Subscribe<OnRoomStarted>(OnRoomStarted);
        progression = AppController.Instance.GetProgressionManager();
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        eventBus.Unsubscribe<OnRoomStarted>(OnRoomStarted);
    }

    public void StartFishermanFight() {
        StartCoroutine(StartBossBattleCutscene());
    }

    protected override IEnumerator StartBossBattleCutscene() {
        eventBus.Publish<OnCutsceneStarted>(new OnCutsceneStarted());
        AppController.Instance.FadeToBlack(1f, .5f);

        // The dialogs, wall and teleport change only after this 1.1 second wait, with the fade
        // started above already running.
        yield return new WaitForSeconds(1.1f);

        jailor.ActivateDialogInteraction(false);
        fisherman.ActivateDialogInteraction(false);

        wall.SetActive(true);
        // The player's position is saved before the move, and EndBossBattleCutscene puts the
        // player back there.
        jailorPosition = player.GetPosition();
        player.SetPosition(transform.position);

        RunManager.Instance.GetLevelCamera().SetCameraType(CameraMode.Follow);
        RunManager.Instance.GetLevelCamera().IncreaseFollowOffset(Vector3.up * 3f);

        AppController.Instance.FadeToBlack(0, 0);
        yield return new WaitForSeconds(2f);

        boss.Init();
        // Two bosses spawn here, but only boss's enemy type is announced when the battle starts.
        secondBastion.Init();
        AppController.Instance.GetSoundtrackManager().SwitchTracksVolumes(1f);

        yield return new WaitForSeconds(bossSpawnDuration);

        eventBus.Publish<OnCutsceneFinished>(new OnCutsceneFinished());
        eventBus.Publish<OnBossBattleStarted>(new OnBossBattleStarted(boss.GetEnemyType()));
    }

    protected override IEnumerator EndBossBattleCutscene() {
        AppController.Instance.FadeToBlack(1f, 1.5f);
        RunManager.Instance.GetLevelCamera().ResetCameraOffset();
        AppController.Instance.GetSoundtrackManager().SwitchTracksVolumes(1f);
        yield return new WaitForSeconds(2);

        RunManager.Instance.GetLevelCamera().SetNewWaypoint(jailor.GetWaypoint(), 2f);
        player.SetPosition(jailorPosition);
        wall.SetActive(false);
        AppController.Instance.FadeToBlack(0, 1f);
        fisherman.TriggerDialogWhenSaved();
    }

    void OnRoomStarted(OnRoomStarted eventData) {
        if (eventData.Room == this) {
            if (progression.CheckQuestCompleted(2))
                fisherman.gameObject.SetActive(false);

            if (progression.CheckQuestCompleted(4))
                prisionerRobot.gameObject.SetActive(false);
        }
    }
}
