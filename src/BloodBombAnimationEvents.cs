/*
 * Relays the bomb's attack-animation events to its BloodBomb owner.
 */
using UnityEngine;

public class BloodBombAnimationEvents : MonoBehaviour
{
    [SerializeField] private BloodBomb owner;

    void JumpEvent()
    {
        owner.Jump();
    }
    void SetDistanceEvent()
    {
        owner.SetDistance();
    }
}
