/*
 * Forwards animation events to the assigned Eradicator, so clips on this object can fire its
 * attack, deflect and spawn steps; owner must be assigned.
 */
using UnityEngine;

public class EradicatorAnimationEvents : MonoBehaviour
{
    [SerializeField]
    private Eradicator owner;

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
