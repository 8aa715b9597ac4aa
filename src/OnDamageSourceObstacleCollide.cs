/*
 * Reports a damage source striking an obstacle, carrying the damage source and the obstacle's
 * collider for whoever handles it.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnDamageSourceObstacleCollide : Dorradex.Managers.Event
{
    public DamageSource DamageSource;
    public Collider Obstacle;

    public OnDamageSourceObstacleCollide(DamageSource damageSource, Collider obstacle)
    {
        DamageSource = damageSource;
        Obstacle = obstacle;
    }
}
