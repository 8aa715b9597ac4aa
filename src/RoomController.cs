/*
 * Base for every room. Create picks one asset variant at random, places it under the world root,
 * turns on the base room and subscribes to reward pickup, wave end and unload events;
 * OnRoomUnloaded removes those subscriptions again. When the waves end, the room's reward spawns
 * near the player, or the pet is called at once if the room has no reward. Picking up the matching
 * reward calls the pet.
 */
using System.Collections.Generic;
using Dorradex.Managers;
using UnityEngine;

public class RoomController : MonoBehaviour {
    protected IEventBus eventBus;

    [Header("ROOM PROPERTIES")]
    [SerializeField]
    protected int id;

    [SerializeField]
    protected GameObject baseRoom;

    [SerializeField]
    protected Transform playerSpawningPoint;

    [SerializeField]
    protected List<InstantiableAssets> instantiableAssets;

    protected RoomType roomType = RoomType.NO_TYPE;
    protected RewardItemType reward = RewardItemType.NoItem;

    /// <summary>
    /// Index of the variant chosen in Create. Subclasses read it after calling base.Create to pick
    /// that variant's traps.
    /// </summary>
    protected int randomVar;

    protected virtual void Awake() {
        eventBus = AppController.Instance.GetEventManager();
    }

    protected virtual void Start() {}

    protected virtual void OnDestroy() { }

    public virtual void Create(int difficulty) {
        if (instantiableAssets.Count > 0) {
            // Random.Range with int arguments excludes the upper bound, so with 3 variants the
            // index is 0, 1 or 2. With an empty list no asset is made and randomVar keeps its
            // previous value.
            randomVar = Random.Range(0, instantiableAssets.Count);
            var assetInstance = Instantiate(instantiableAssets[randomVar].assets, WorldManager.Instance.GetWorldRoot());
            // The position comes from the room, but the rotation comes from the prefab itself.
            assetInstance.transform.SetPositionAndRotation(transform.position, instantiableAssets[randomVar].assets.transform.rotation);
            assetInstance.SetActive(true);
        }

        baseRoom.SetActive(true);

        eventBus.Subscribe<OnRewardItemPicked>(OnRewardItemPicked);
        eventBus.Subscribe<OnWavesFinished>(OnWavesFinished);
        eventBus.Subscribe<OnRoomUnloaded>(OnRoomUnloaded);
    }

    public virtual void Clear() {
        baseRoom.SetActive(false);
    }

    protected virtual void SpawnReward() {
        // With no reward set, nothing spawns and ExitRoomWithPet is called straight away.
        if (reward != RewardItemType.NoItem) {
            var rewardSpawnPosition = RunManager.Instance.GetActivePlayer().GetPosition();
            rewardSpawnPosition.y = 1f;

            RunManager.Instance.CreateReward(reward, rewardSpawnPosition);
            eventBus.Publish<OnRewardSpawned>(new OnRewardSpawned(rewardSpawnPosition));
        } else {
            RunManager.Instance.ExitRoomWithPet();
        }
    }

    public void SpawnReward(RewardItemType forcedReward) {
        // Unlike the virtual SpawnReward, this places the item at a floor point near the player
        // raised by 1.5 units, rather than at a fixed height of 1.
        var rewardSpawnPosition = WorldManager.Instance.GetFloorPoint(RunManager.Instance.GetActivePlayer().GetPosition(), 3f, true, true) + Vector3.up * 1.5f;
        RunManager.Instance.CreateReward(forcedReward, rewardSpawnPosition);
        eventBus.Publish<OnRewardSpawned>(new OnRewardSpawned(rewardSpawnPosition));
    }

    public int GetCellsRoomReward() {
        var currentWorld = RunManager.Instance.GetWorldsCompleted();
        return AppController.Instance.GetProgressionManager().GetRoomRewardQuantity("cells", roomType, currentWorld);
    }

    public int GetExpRoomReward() {
        // Only combat, elite combat and challenge rooms give experience; every other room type
        // returns 0.
        switch(roomType) {
            case RoomType.COMBAT:
            case RoomType.ELITE_COMBAT:
            case RoomType.CHALLENGE:
                var currentWorld = RunManager.Instance.GetWorldsCompleted();
                return AppController.Instance.GetProgressionManager().GetRoomRewardQuantity("exp", roomType, currentWorld);
        }
        return 0;
    }

    private void CallPet() {
        RunManager.Instance.ExitRoomWithPet();
    }

    public int GetId() {
        return id;
    }

    public RoomType GetRoomType() {
        return roomType;
    }

    public void SetRoomType(RoomType type) {
        roomType = type;
    }

    public Transform GetPlayerSpawningPoint() {
        return playerSpawningPoint;
    }

    public RewardItemType GetReward() {
        return reward;
    }

    public void SetReward(RewardItemType newReward) {
        reward = newReward;
    }

    protected virtual void OnRewardItemPicked(OnRewardItemPicked eventData) {
        // Shop, quest and untyped rooms never call the pet on pickup, and any item whose type
        // differs from the room's reward is ignored.
        if (roomType != RoomType.SHOP && roomType != RoomType.QUEST && roomType != RoomType.NO_TYPE && eventData.ItemType == reward) {
            switch (reward) {
                case RewardItemType.DamageSkill:
                case RewardItemType.DeflectSkill:
                case RewardItemType.SupportSkill:
                case RewardItemType.StatSkill:
                    // Skill rewards call the pet after a 0.15 second delay through Invoke; all
                    // other items call it at once.
                    Invoke(nameof(CallPet), .15f);
                    break;
                default:
                    CallPet();
                    break;
            }
        }
    }

    protected virtual void OnWavesFinished(OnWavesFinished eventData) {
        SpawnReward();
        
        if (roomType == RoomType.CHALLENGE)
            RunManager.Instance.GetUIManager().GetPopUpsUI().DeactivateChallengePopUp();
    }

    protected virtual void OnRoomUnloaded(OnRoomUnloaded eventData) {
        eventBus.Unsubscribe<OnRewardItemPicked>(OnRewardItemPicked);
        eventBus.Unsubscribe<OnWavesFinished>(OnWavesFinished);
        eventBus.Unsubscribe<OnRoomUnloaded>(OnRoomUnloaded);
    }
}
