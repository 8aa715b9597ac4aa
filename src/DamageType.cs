/// <summary>
/// Kind of weapon behind a damage source.
/// </summary>
public enum DamageType
{
    Projectile,
    Boomerang,
    Laser,
    MagicOrb,
    Sword
}
