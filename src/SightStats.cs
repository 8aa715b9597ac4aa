using System;

/// <summary>
/// Sight cone of an enemy: angle in degrees, radius range and the delay before it notices a target.
/// </summary>
[Serializable]
public struct SightStats
{
    public float angle;
    public float maxRadius;
    public float minRadius;
    public float delay;
    public bool canSee;
}
