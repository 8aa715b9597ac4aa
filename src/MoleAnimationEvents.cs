/*
 * Relays the mole's animation events for shooting and for switching its hitbox on and off.
 */
using UnityEngine;

public class MoleAnimationEvents : MonoBehaviour
{
    [SerializeField] private Mole owner;

    private void ShootEvent()
    {
        owner.Shoot();
    }
    private void EnableHitbox()
    {
        owner.EnableHitbox(true);
    }
    private void DisableHitbox()
    {
        owner.EnableHitbox(false);
    }
}
