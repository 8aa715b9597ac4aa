using System;

/// <summary>
/// Deflect values of a player; damageIncrement is a percentage on top of damage.
/// </summary>
[Serializable]
public struct DeflectStats
{
    public bool canDeflect;
    public float cooldown;
    public float duration;
    public float damage;
    public float damageIncrement;
}
