/// <summary>
/// Flight values of the Eradicator's boomerang.
/// </summary>
public struct BoomerangStats
{
    public float timeFloating;
    public float size;
    public float travelDistance;
    public float forwardSpeed;
    public float backwardSpeed;
}
