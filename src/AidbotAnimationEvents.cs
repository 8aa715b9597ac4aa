/*
 * Relays the by-name ShootEvent call to the serialized Aidbot's Shoot.
 */
using UnityEngine;
public class AidbotAnimationEvents : MonoBehaviour
{
    [SerializeField] private Aidbot owner;

    private void ShootEvent()
    {
        owner.Shoot();
    }
}
