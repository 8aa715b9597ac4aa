/*
 * Announces a loaded room; ArenaRoomController compares Room with its own GameObject.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnRoomLoaded : Dorradex.Managers.Event
{
    public RoomController Room;

    public OnRoomLoaded(RoomController room)
    {
        Room = room;
        Debug.Log("Room Loaded!");
    }
}
