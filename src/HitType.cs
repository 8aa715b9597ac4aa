/// <summary>
/// How often a damage source hits: once, or every tick while it overlaps.
/// </summary>
public enum HitType
{
    OnlyOne,
    Tick
}
