/// <summary>
/// Flight values of the Spark's magic orb.
/// </summary>
public struct MagicOrbStats
{
    public float size;
    public float travelDistance;
    public float forwardSpeed;
    public float backwardSpeed;
}
