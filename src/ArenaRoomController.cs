/*
 * Arena room that makes its waves when it loads. OnRoomLoaded asks the wave manager for the
 * configured arena wave count, and StartBattle starts them. In place of a plain reward spawn, a
 * coroutine runs a fade as a cutscene, hides the door and shows arenaReward. Create also adds one
 * to three traps, depending on difficulty.
 */
using Dorradex.Managers;
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class ArenaRoomController : RoomController
{
    [Header("ARENA")]
    [SerializeField] private Transform roomCentre;
    [SerializeField] private GameObject door;
    [SerializeField] private GameObject arenaReward;


    /// <summary>
    /// Replaces the base Awake: it subscribes to OnRoomLoaded, which OnDestroy must unsubscribe,
    /// and sets roomType to QUEST.
    /// </summary>
    protected override void Awake()
    {
        eventBus = AppController.Instance.GetEventManager();
        eventBus.Subscribe<OnRoomLoaded>(OnRoomLoaded);
        roomType = RoomType.QUEST;
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();
        eventBus.Unsubscribe<OnRoomLoaded>(OnRoomLoaded);
    }

    public void StartBattle()
    {
        WorldManager.Instance.GetWaveManager().StartWave();
    }

    /// <summary>
    /// Each wait is the fade duration plus a margin (0.2 s, then 1 s), so the door and reward
    /// change between the two fade calls, and the cutscene ends after the second.
    /// </summary>
    IEnumerator FinishBattleCoroutine()
    {
        eventBus.Publish(new OnCutsceneStarted());
        AppController.Instance.FadeToBlack(1f, 0f);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.2f);

        ActivateDoor(false);
        arenaReward.SetActive(true);

        AppController.Instance.FadeToBlack(0f, 0f);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 1f);
        eventBus.Publish(new OnCutsceneFinished());
    }

    /// <summary>
    /// The player is moved to roomCentre whatever newState is.
    /// </summary>
    public void ActivateDoor(bool newState)
    {
        door.SetActive(newState);
        RunManager.Instance.GetActivePlayer().SetPosition(roomCentre.position);
    }

    /// <summary>
    /// Runs FinishBattleCoroutine, which activates arenaReward, in place of a direct reward spawn.
    /// </summary>
    protected override void SpawnReward()
    {
        StartCoroutine(FinishBattleCoroutine());
    }

    /// <summary>
    /// Difficulty 1 gives traps[0] only, 2 adds traps[1], and 3 or more also adds traps[2], so the
    /// array needs that many entries. Each trap takes this room's position and the assets'
    /// rotation.
    /// </summary>
    public override void Create(int difficulty)
    {
        base.Create(difficulty);

        //Traps
        if (instantiableAssets[randomVar].traps.Length > 0)
        {
            GameObject trap = Instantiate(instantiableAssets[randomVar].traps[0], WorldManager.Instance.GetWorldRoot());
            trap.transform.SetPositionAndRotation(transform.position, instantiableAssets[randomVar].assets.transform.rotation);
            if (difficulty >= 2)
            {
                GameObject secondTrap = Instantiate(instantiableAssets[randomVar].traps[1], WorldManager.Instance.GetWorldRoot());
                secondTrap.transform.SetPositionAndRotation(transform.position, instantiableAssets[randomVar].assets.transform.rotation);
                secondTrap.SetActive(true);
            }
            if (difficulty >= 3)
            {
                GameObject thirdTrap = Instantiate(instantiableAssets[randomVar].traps[2], WorldManager.Instance.GetWorldRoot());
                thirdTrap.transform.SetPositionAndRotation(transform.position, instantiableAssets[randomVar].assets.transform.rotation);
                thirdTrap.SetActive(true);
            }
            trap.SetActive(true);
        }
    }
    /// <summary>
    /// Runs on every room load but acts only for this GameObject; the wave count comes from the run
    /// stats library.
    /// </summary>
    private void OnRoomLoaded(OnRoomLoaded eventData)
    {

        if (eventData.Room.gameObject == this.gameObject)
        {
            int waves = AppController.Instance.GetStatsManager().GetGeneralLibrary().run.arenaWaves;
            WorldManager.Instance.GetWaveManager().ForceWavesCreation(waves, true);
        }
    }
}
