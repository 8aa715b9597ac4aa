/*
 * Signals that the tree map was deactivated; it carries no data.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnTreeMapDeactivated : Dorradex.Managers.Event
{
    public OnTreeMapDeactivated()
    {

    }
}
