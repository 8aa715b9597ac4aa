/*
 * Signals that a key rebind started; it carries no data.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnKeyRebindStarted : Dorradex.Managers.Event
{
    public OnKeyRebindStarted()
    {

    }
}
