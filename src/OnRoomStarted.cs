/*
 * Announces a started room, its type and whether it is the first room.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnRoomStarted : Dorradex.Managers.Event
{
    public RoomController Room;
    public RoomType RoomType;
    public bool FirstRoom;

    /// <summary>
    /// RoomType is read from the room once here, so later changes to it do not show in this event.
    /// </summary>
    public OnRoomStarted(RoomController room, bool firstRoom)
    {
        Room = room;
        RoomType = room.GetRoomType();
        FirstRoom = firstRoom;
    }
}
