/*
 * Signals finished waves for a room; EffectManager plays its LastEnemyKill feedback.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnWavesFinished : Dorradex.Managers.Event
{
    public RoomController Room;

    public OnWavesFinished(RoomController room)
    {
        Room = room;
    }
}
