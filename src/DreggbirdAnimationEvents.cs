/*
 * Forwards the animation's shoot event to the linked Dreggbird's Shoot method.
 */
using UnityEngine;

public class DreggbirdAnimationEvents : MonoBehaviour
{
    [SerializeField]
    private Dreggbird owner;

    private void ShootEvent()
    {
        owner.Shoot();
    }
}
