/*
 * Builds a combat room. It places trap prefabs from the variant chosen by the base Create at the
 * room's position with the variant's rotation, adding more traps as difficulty rises.
 */
using Dorradex.Managers;
using UnityEngine;

public class CombatRoomController : RoomController {
    protected override void Awake() {
        base.Awake();

        roomType = RoomType.COMBAT;
    }

    public override void Create(int difficulty) {
        base.Create(difficulty);

        var trap1Instance = Instantiate(instantiableAssets[randomVar].traps[0], WorldManager.Instance.GetWorldRoot());
        trap1Instance.transform.SetPositionAndRotation(transform.position, instantiableAssets[randomVar].assets.transform.rotation);

        // Difficulty 1 instantiates only traps[0], 2 adds traps[1], and 3 or more adds traps[2] as
        // well, so the traps array needs three entries at difficulty 3.
        if (difficulty >= 2) {
            var trap2Instance = Instantiate(instantiableAssets[randomVar].traps[1], WorldManager.Instance.GetWorldRoot());
            trap2Instance.transform.SetPositionAndRotation(transform.position, instantiableAssets[randomVar].assets.transform.rotation);
        }

        if (difficulty >= 3) {
            var trap3Instance = Instantiate(instantiableAssets[randomVar].traps[2], WorldManager.Instance.GetWorldRoot());
            trap3Instance.transform.SetPositionAndRotation(transform.position, instantiableAssets[randomVar].assets.transform.rotation);
        }

        trap1Instance.SetActive(true);
    }
}
