/*
 * Relays the by-name jump and big-bullet shot calls to the serialized Macarena.
 */
using UnityEngine;
public class MacarenaAnimationEvents : MonoBehaviour
{
    [SerializeField] private Macarena owner;

    private void JumpShootEvent()
    {
        owner.JumpShoot();
    }

    private void BigBulletShootEvent()
    {
        owner.BigBulletShoot();
    }
}
