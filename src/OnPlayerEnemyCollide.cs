/*
 * Reports the player touching an enemy, with the damage and whether reduction applies.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnPlayerEnemyCollide : Dorradex.Managers.Event
{
    public bool ApplyReduction;
    public float Damage;

    public OnPlayerEnemyCollide(float damage, bool applyReduction)
    {
        ApplyReduction = applyReduction;
        Damage = damage;
    }
}
