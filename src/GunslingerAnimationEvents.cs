/*
 * Forwards animation-event calls to the owning Gunslinger, so attack, deflect and spawn steps
 * follow the timing of the animation clips.
 */
using UnityEngine;

public class GunslingerAnimationEvents : MonoBehaviour
{
    [SerializeField] private Gunslinger owner;

    public void Attack()
    {
        owner.Attack();
    }

    public void EndAttack()
    {
        owner.EndAttack();
    }

    public void Deflect()
    {
        owner.Deflect();
    }

    public void EndDeflect()
    {
        owner.EndDeflect();
    }

    public void EndSpawn()
    {
        owner.EndSpawn();
    }
}
