/// <summary>
/// Extra movement a projectile can add to its flight.
/// </summary>
public enum AdditionalMovement
{
    Translation,
    Rotation
}
