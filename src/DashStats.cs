using System;

/// <summary>
/// Dash values of a player; regenTimeReduction is a percentage taken off regenTime.
/// </summary>
[Serializable]
public struct DashStats
{
    public bool canDash;
    public int currCharges;
    public int maxCharges;
    public int regenTimeReduction;
    public float regenTime;
    public float time;
    public float distance;
}
