/// <summary>
/// Flight phase of the Spark's magic orb; an orbiting orb is Rotating.
/// </summary>
public enum MagicOrbState
{
    Rotating,
    Going,
    Idle,
    Coming,
    Orbit = Rotating
}
