/*
 * Signals that the player's dash finished; it carries no data.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnPlayerDashFinished : Dorradex.Managers.Event
{
    public OnPlayerDashFinished()
    {

    }
}
