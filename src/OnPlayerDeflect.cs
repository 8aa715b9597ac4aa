/*
 * Signals that the player deflected; it carries no data.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnPlayerDeflect : Dorradex.Managers.Event
{
    public OnPlayerDeflect()
    {

    }
}
