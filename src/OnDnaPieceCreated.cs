/*
 * Signals that a DNA piece was created; it carries no data.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnDnaPieceCreated : Dorradex.Managers.Event
{
    public OnDnaPieceCreated()
    {

    }
}
