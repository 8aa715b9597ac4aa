/// <summary>
/// Kind of weapon behind a damage source; Area, the default, stays on sources that set no kind (areas).
/// </summary>
public enum DamageType
{
    Area,
    Projectile,
    Boomerang,
    Laser,
    MagicOrb,
    Sword
}
