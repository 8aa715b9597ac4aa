/*
 * Reacts to an Egg quest item being picked up: it unlocks insight (2, 1) and creates a quest
 * object from eggTrial, ignoring every other item.
 */
using UnityEngine;
using Dorradex.Managers;

public class W2Quest00RoomController : RoomController {
    private ProgressionManager progression;

    [Header("W2 QUEST 00")]
    [SerializeField]
    GameObject eggTrial;

    protected override void Awake() {
        base.Awake();

        // Subscribed in Awake and removed in OnDestroy, so pickups are handled even before Create
        // and after the room unloads.
        AppController.Instance.GetEventManager().Subscribe<OnQuestItemPicked>(OnQuestItemPicked);
        progression = AppController.Instance.GetProgressionManager();
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        AppController.Instance.GetEventManager().Unsubscribe<OnQuestItemPicked>(OnQuestItemPicked);
    }

    void OnQuestItemPicked(OnQuestItemPicked eventData) {
        if (eventData.Item == QuestItemType.Egg) {
            AppController.Instance.GetProgressionManager().GetItemInfo(QuestItemType.Egg);
            AppController.Instance.GetProgressionManager().UnlockInsight(2, 1);
            AppController.Instance.GetProgressionManager().CreateQuestObject(eventData.Item, eggTrial);
        }
    }
}
