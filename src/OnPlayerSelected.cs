/*
 * Signals that a player was selected; it carries no data.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnPlayerSelected : Dorradex.Managers.Event
{
    public OnPlayerSelected()
    {

    }
}
