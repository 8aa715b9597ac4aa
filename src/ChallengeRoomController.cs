/*
 * Builds a challenge room. Using the asset variant chosen by the base Create, it instantiates that
 * variant's trap prefabs under the world root at the room's position, with the variant's rotation.
 */
using Dorradex.Managers;
using UnityEngine;

public class ChallengeRoomController : RoomController {
    protected override void Awake() {
        base.Awake();

        roomType = RoomType.CHALLENGE;
    }

    public override void Create(int difficulty) {
        base.Create(difficulty);

        var trap1Instance = Instantiate(instantiableAssets[randomVar].traps[0], WorldManager.Instance.GetWorldRoot());
        trap1Instance.transform.SetPositionAndRotation(transform.position, instantiableAssets[randomVar].assets.transform.rotation);

        // Lower difficulty adds traps. Difficulty 0 or 1 spawns all three, 2 spawns traps[0] and
        // traps[2], and 3 or more spawns only traps[0]. Any variant used at difficulty below 3
        // needs three traps entries.
        if (difficulty < 2) {
            var trap2Instance = Instantiate(instantiableAssets[randomVar].traps[1], WorldManager.Instance.GetWorldRoot());
            trap2Instance.transform.SetPositionAndRotation(transform.position, instantiableAssets[randomVar].assets.transform.rotation);
            trap2Instance.SetActive(true);
        }

        if (difficulty < 3) {
            var trap3Instance = Instantiate(instantiableAssets[randomVar].traps[2], WorldManager.Instance.GetWorldRoot());
            trap3Instance.transform.SetPositionAndRotation(transform.position, instantiableAssets[randomVar].assets.transform.rotation);
            trap3Instance.SetActive(true);
        }

        trap1Instance.SetActive(true);
    }
}
