/*
 * Announces a spawned reward at a world position; construction also logs a message.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnRewardSpawned : Dorradex.Managers.Event
{
    public Vector3 Position;

    public OnRewardSpawned(Vector3 position)
    {
        Position = position;
        Debug.Log("Reward Spawned!");
    }
}
