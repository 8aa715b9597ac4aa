/*
 * Signals that a DNA piece was released; it carries no data.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnDnaPieceReleased : Dorradex.Managers.Event
{
    public OnDnaPieceReleased()
    {
        
    }
}
