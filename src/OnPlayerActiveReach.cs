/*
 * Signals that the player's active was reached; it carries no data.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnPlayerActiveReach : Dorradex.Managers.Event
{
    public OnPlayerActiveReach()
    {

    }
}
