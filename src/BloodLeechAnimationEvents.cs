/*
 * Relays an animation event to the owning BloodLeech's Shoot.
 */
using UnityEngine;

public class BloodLeechAnimationEvents : MonoBehaviour
{
    [SerializeField] BloodLeech owner;

    void ShootEvent()
    {
        owner.Shoot();
    }
}
