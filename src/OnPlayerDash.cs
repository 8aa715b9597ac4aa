/*
 * Signals that the player dashed; it carries no data.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnPlayerDash : Dorradex.Managers.Event
{
    public OnPlayerDash()
    {
        
    }
}
