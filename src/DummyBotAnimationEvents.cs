/*
 * Forwards the shoot animation event to the DummyBot's Shoot.
 */
using UnityEngine;

public class DummyBotAnimationEvents : MonoBehaviour
{
    [SerializeField] private DummyBot owner;

    void ShootEvent()
    {
        owner.Shoot();
    }
}
