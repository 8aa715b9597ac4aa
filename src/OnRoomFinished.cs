/*
 * Signals a finished room, carrying the RoomController of that room.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnRoomFinished : Dorradex.Managers.Event
{
    public RoomController Room;

    public OnRoomFinished(RoomController room)
    {
        Room = room;
    }
}
