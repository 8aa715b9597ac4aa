/// <summary>
/// Enemy difficulty tier of an enemy group.
/// </summary>
public enum Difficulty
{
    Easy
}
