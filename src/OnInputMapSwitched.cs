/*
 * Announces an input map switch, carrying the new map's name string.
 */
using Dorradex.Managers;
using UnityEngine;

public class OnInputMapSwitched : Dorradex.Managers.Event
{
    public string NewInputMap;

    public OnInputMapSwitched(string newInputMap)
    {
        NewInputMap = newInputMap;
    }
}
