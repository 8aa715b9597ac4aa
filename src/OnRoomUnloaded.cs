/*
 * Announces an unloaded room, carrying its RoomController; construction also logs a message.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnRoomUnloaded : Dorradex.Managers.Event
{
    public RoomController Room;

    public OnRoomUnloaded(RoomController room)
    {
        Room = room;
        Debug.Log("Room Unloaded!");
    }
}
