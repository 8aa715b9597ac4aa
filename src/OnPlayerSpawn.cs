/*
 * Signals that the player spawned, carrying its PlayerBehaviour.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnPlayerSpawn : Dorradex.Managers.Event
{
    public PlayerBehaviour Player;

    public OnPlayerSpawn(PlayerBehaviour player)
    {
        Player = player;
    }
}
