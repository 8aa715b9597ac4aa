/// <summary>
/// Particle and sound feedback a projectile plays when it hits.
/// </summary>
public enum ProjCollisionFX
{
    Normal,
    Big
}
