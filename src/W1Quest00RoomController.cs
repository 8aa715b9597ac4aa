/*
 * Quest room that enables the waterfall trigger while created. It hides the roof whenever a
 * Player-layer collider enters this object's trigger and shows the roof again on exit.
 */
using Dorradex.Managers;
using UnityEngine;

public class W1Quest00RoomController : RoomController {
    [Header("W1 QUEST 00")]
    [SerializeField]
    Collider waterfallTrigger;

    [SerializeField]
    GameObject questPrefab;

    [SerializeField]
    GameObject roof;

    public override void Create(int difficulty) {
        base.Create(difficulty);

        // The trigger is disabled again in OnRoomUnloaded, so it is only enabled between Create
        // and unload.
        waterfallTrigger.enabled = true;
        eventBus.Subscribe<OnQuestItemPicked>(OnQuestItemPicked);
    }

    protected override void OnRoomUnloaded(OnRoomUnloaded eventData) {
        base.OnRoomUnloaded(eventData);

        waterfallTrigger.enabled = false;
        eventBus.Unsubscribe<OnQuestItemPicked>(OnQuestItemPicked);
    }

    void OnQuestItemPicked(OnQuestItemPicked eventData) {
    }

    void OnTriggerEnter(Collider collider) {
        // The check is by layer, so any collider on the Player layer counts.
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player"))
            roof.SetActive(false);
    }

    void OnTriggerExit(Collider collider) {
        if (collider.gameObject.layer == LayerMask.NameToLayer("Player"))
            roof.SetActive(true);
    }
}
