/*
 * Reports a heal with the player's new health; Revive defaults to false.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnPlayerHeal : Dorradex.Managers.Event
{
    public float NewHealth;
    public bool Revive = false;

    public OnPlayerHeal(float playerHealth, bool revive = false)
    {
        NewHealth = playerHealth;
        Revive = revive;
    }
}
