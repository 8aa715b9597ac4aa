/// <summary>
/// Flight phase of the Eradicator's boomerang.
/// </summary>
public enum BoomerangState
{
    Idle,
    Going,
    Floating,
    Coming
}
