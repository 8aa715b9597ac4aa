/// <summary>
/// Family of an alteration skill; the value indexes alteration panels and icons.
/// </summary>
public enum AlterationFamily
{
    None
}
