/// <summary>
/// Altered state a damage source applies on hit.
/// </summary>
public enum Effect
{
    None,
    Slow,
    Poison,
    Root,
    Stun,
    Electrify,
    Knockback,
    Purify
}
