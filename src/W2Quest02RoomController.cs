/*
 * Drives a boss room that is reached by boat. ActivateBoat plays a faded cutscene that installs
 * the battery, takes the battery item and turns on the cutscene trigger, then opens the keeper's
 * success dialog. The boss cutscene parents the player to the boat and sails it toward finalPoint
 * during a fade. It then jumps the boat to the sea position, hands the player back and starts the
 * boss. The end cutscene sails back from the island position and stops the turbines.
 */
using Dorradex.Managers;
using System.Collections;
using UnityEngine;

public class W2Quest02RoomController : BossRoomController
{
    [Header("W2 QUEST 02")]
    [SerializeField] private BoatKeeper boatKeeper;
    [SerializeField] private GameObject boat;
    [SerializeField] private GameObject boatWalls;
    [SerializeField] private GameObject battery;
    [SerializeField] private Transform boatSeaPosition;
    [SerializeField] private Transform boatIslandPosition;
    [SerializeField] private float boatDistance;
    [SerializeField] private float boatSpeed;
    [SerializeField] private InteractiveObject islandOogles;
    [SerializeField] private CFX_AutoRotate[] turbines;
    [SerializeField] private ParticleSystem turbinesFX;

    /// <summary>
    /// Target of each boat ride: boat position plus its forward times boatDistance. A boat at
    /// (0,0,0) facing +z with distance 20 gives (0,0,20).
    /// </summary>
    private Vector3 finalPoint;

    protected override void Awake()
    {
        base.Awake();

        eventBus.Subscribe<OnRoomLoaded>(OnRoomLoaded);

        roomType = RoomType.QUEST;

        finalPoint = boat.transform.position + boat.transform.forward * boatDistance;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventBus.Unsubscribe<OnRoomLoaded>(OnRoomLoaded);
    }

    public override void Create(int difficulty)
    {
        base.Create(difficulty);

        // The trigger stays off until ActivateBoatCoroutine turns it on, so the battery must be
        // installed first.
        cutsceneTrigger.gameObject.SetActive(false);
    }

    public void ActivateBoat()
    {
        StartCoroutine(ActivateBoatCoroutine());
    }

    private IEnumerator ActivateBoatCoroutine()
    {
        eventBus.Publish(new OnCutsceneStarted());

        AppController.Instance.FadeToBlack(1, 0);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.6f);

        cutsceneTrigger.gameObject.SetActive(true);
        battery.SetActive(true);

        AppController.Instance.FadeToBlack(0, 0);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration()+0.2f);

        // The item is taken only after the screen has faded back in.
        AppController.Instance.GetProgressionManager().RemoveItem(QuestItemType.Battery);

        eventBus.Publish(new OnCutsceneFinished());

        boatKeeper.StartSuccessDialog();
    }

    protected override IEnumerator StartBossBattleCutscene()
    {
        eventBus.Publish(new OnCutsceneStarted());

        levelCamera.SetNewWaypoint(cutsceneWaypoint, 2f);
        // Parenting carries the player along with the boat as it moves; the player goes back to
        // the player root afterwards.
        player.transform.SetParent(boat.transform);
        boatWalls.SetActive(true);

        yield return new WaitForSeconds(1f);

        AppController.Instance.FadeToBlack(1, 1.5f);
        

        turbines[0].rotation.z = 300;
        turbines[1].rotation.z = 300;

        turbinesFX.Play();

        // Moves boatSpeed units per second, one step per frame, and ends within 0.5 units of the
        // target. At speed 5 and 60 fps each step is about 0.083 units.
        while((finalPoint - boat.transform.position).magnitude > 0.5f)
        {
            boat.transform.position = Vector3.MoveTowards(boat.transform.position, finalPoint, Time.deltaTime * boatSpeed);
            yield return null;
        }

        // The jump to the sea position happens after the ride, once the fade started above has
        // run.
        boat.transform.position = boatSeaPosition.position;
        player.transform.SetParent(RunManager.Instance.GetPlayerRoot());
        // Snapping the camera onto the player first keeps it from sweeping across from the boat's
        // old spot.
        levelCamera.transform.position = player.GetPosition();
        levelCamera.IncreaseFollowOffset(new Vector3(0, 9, 0));
        levelCamera.SetCameraType(CameraMode.Follow);

        AppController.Instance.FadeToBlack(0, 0);
        yield return new WaitForSeconds(2f);

        // The boss starts only after the fade back and a two-second wait, then the battle-start
        // event carries its enemy type.
        boss.Init();
        AppController.Instance.GetSoundtrackManager().SwitchTracksVolumes(1);

        eventBus.Publish(new OnCutsceneFinished());
        eventBus.Publish(new OnBossBattleStarted(boss.GetEnemyType()));
    }

    protected override IEnumerator EndBossBattleCutscene()
    {
        eventBus.Publish(new OnCutsceneStarted());

        // Undoes the 9-unit follow offset added when the fight began.
        RunManager.Instance.GetLevelCamera().ResetCameraOffset();

        player.transform.SetParent(boat.transform);

        AppController.Instance.FadeToBlack(1, 1.5f);
        AppController.Instance.GetSoundtrackManager().SwitchTracksVolumes(1);
        yield return new WaitForSeconds(2f);

        boat.transform.position = boatIslandPosition.position;
        // Recomputed from the island position, so the return ride uses the same distance and the
        // island position's forward direction.
        finalPoint = boat.transform.position + boat.transform.forward * boatDistance;

        AppController.Instance.FadeToBlack(0, 1);

        while ((finalPoint - boat.transform.position).magnitude > 0.5f)
        {
            boat.transform.position = Vector3.MoveTowards(boat.transform.position, finalPoint, Time.deltaTime * boatSpeed);
            yield return null;
        }

        turbines[0].rotation.z = 0;
        turbines[1].rotation.z = 0;

        turbinesFX.Stop();

        player.transform.SetParent(RunManager.Instance.GetPlayerRoot());
        boatWalls.SetActive(false);

        eventBus.Publish(new OnCutsceneFinished());
    }

    private void OnRoomLoaded(OnRoomLoaded eventData)
    {
        if(eventData.Room == this)
        {
            // Runs on every load of this room, so the island oogles is never interactive here.
            islandOogles.DisableInteractiveObject();
        }
    }
}
