/*
 * Runs a room quest around a fisherman quest item and an egg eater that blocks his home. On load,
 * the fisherman stands outside if the player carries the item. When the room starts, that item is
 * taken away. MoveEggEater plays a faded cutscene that clears the blockers. If the fisherman had
 * been brought, it puts him inside his home and opens his thanks dialog. When his home dialog
 * ends, a second faded cutscene reveals the reward.
 */
using Dorradex.Managers;
using System.Collections;
using UnityEngine;

public class W2Quest01RoomController : RoomController
{
    private ProgressionManager progression;

    [Header("W2 QUEST 01")]
    [SerializeField] private GameObject eggEater;
    [SerializeField] private GameObject fishermanOutHome;
    [SerializeField] private GameObject fishermanInHome;
    [SerializeField] private GameObject fishermanDoor;
    [SerializeField] private GameObject homeCeiling;
    [SerializeField] private GameObject fishermanReward;
    [SerializeField] private DialogSO fishermanThanksDialog;
    [SerializeField] private DialogSO fishermanHomeDialog;
    [SerializeField] private InteractiveObject oogles;

    /// <summary>
    /// Holds whether the item was carried at load. OnRoomStarted removes the item, so the cutscene
    /// can no longer ask the progression manager.
    /// </summary>
    private bool hadFisherman;

    protected override void Awake()
    {
        base.Awake();

        // The event bus is shared, so each handler below checks that the event concerns this room
        // or one of its dialogs.
        eventBus.Subscribe<OnRoomLoaded>(OnRoomLoaded);
        eventBus.Subscribe<OnRoomStarted>(OnRoomStarted);
        eventBus.Subscribe<OnDialogFinished>(OnDialogFinished);

        progression = AppController.Instance.GetProgressionManager();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        eventBus.Unsubscribe<OnRoomLoaded>(OnRoomLoaded);
        eventBus.Unsubscribe<OnRoomStarted>(OnRoomStarted);
        eventBus.Unsubscribe<OnDialogFinished>(OnDialogFinished);
    }

    public void MoveEggEater()
    {
        StartCoroutine(MoveEggEaterCoroutine());
    }

    private IEnumerator MoveEggEaterCoroutine()
    {
        eventBus.Publish(new OnCutsceneStarted());

        AppController.Instance.FadeToBlack(1, 0);
        // Waits the fade duration plus half a second before swapping objects, so the swaps happen
        // after the fade has finished.
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.5f);

        fishermanDoor.SetActive(false);
        fishermanOutHome.SetActive(false);
        eggEater.SetActive(false);
        homeCeiling.SetActive(false);

        AppController.Instance.FadeToBlack(0, 0);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 1f);

        // The cutscene is closed before the camera is switched back and any dialog opens.
        eventBus.Publish(new OnCutsceneFinished());

        RunManager.Instance.GetLevelCamera().SetCameraType(CameraMode.Follow);

        if (hadFisherman)
        {
            fishermanInHome.SetActive(true);

            RunManager.Instance.GetUIManager().GetDialogUI().StartDialog(fishermanThanksDialog);
            // Once the fisherman is home, the oogles object can no longer be interacted with.
            oogles.DisableInteractiveObject();
        }
    }

    private IEnumerator GiveFishermanReward()
    {
        eventBus.Publish(new OnCutsceneStarted());
        AppController.Instance.FadeToBlack(1, 0);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.2f);

        fishermanReward.SetActive(true);

        AppController.Instance.FadeToBlack(0, 0);
        yield return new WaitForSeconds(AppController.Instance.GetFadeToBlackDuration() + 0.2f);

        eventBus.Publish(new OnCutsceneFinished());
    }

    private void OnRoomLoaded(OnRoomLoaded eventData)
    {
        if (eventData.Room == this)
        {
            fishermanOutHome.SetActive(progression.PlayerHasItem(QuestItemType.Fisherman));
            hadFisherman = progression.PlayerHasItem(QuestItemType.Fisherman);
        }
    }

    private void OnRoomStarted(OnRoomStarted eventData)
    {
        if (eventData.Room == this)
        {
            // The check keeps RemoveItem from being called when the player never carried the
            // fisherman.
            if(progression.PlayerHasItem(QuestItemType.Fisherman))
            {
                progression.RemoveItem(QuestItemType.Fisherman);
            }
        }   
    }

    private void OnDialogFinished(OnDialogFinished eventData)
    {
        // Only the home dialog gives the reward; every other finished dialog is ignored.
        if(eventData.Dialog == fishermanHomeDialog)
        {
            StartCoroutine(GiveFishermanReward());
        }
    }
}
