using UnityEngine;

/// <summary>
/// Area damage source (slashes, waves, explosions, auras, trap zones): its trigger volume hits what
/// stands inside it. Size, damage, lifetime and active time all come from DamageSource.
/// </summary>
public class AreaBehaviour : DamageSource
{
}
