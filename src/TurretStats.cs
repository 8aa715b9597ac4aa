/// <summary>
/// Values of the Gunslinger's turret.
/// </summary>
public struct TurretStats
{
    public float rate;
    public float range;
    public float bulletSpeed;
    public float damageMult;
    public float activeTime;
}
