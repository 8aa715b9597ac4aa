/// <summary>
/// Flight phase of the Slasher's thrown sword.
/// </summary>
public enum SwordState
{
    Idle,
    Going,
    Fixed,
    Coming
}
