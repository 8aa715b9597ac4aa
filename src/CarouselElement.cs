using System;
using UnityEngine;

/// <summary>
/// One stop of the hub carousel: where the lab camera goes, the title key and the screen it opens.
/// </summary>
[Serializable]
public class CarouselElement
{
    public Transform waypoint;
    public string nameKey;
    public HubScreen screen;
}
