/*
 * Signals that the tree map was activated; it carries no data.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnTreeMapActivated : Dorradex.Managers.Event
{
    public OnTreeMapActivated()
    {

    }
}
