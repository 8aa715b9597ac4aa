/*
 * Receives animation events on the animated object and passes each one straight to the Spark owner
 * assigned in the inspector.
 */
using UnityEngine;

public class SparkAnimationEvents : MonoBehaviour
{
    [SerializeField] private Spark owner;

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
