/// <summary>
/// Family of a DNA mutation; the value indexes family colours and icons, the name matches unlock data.
/// </summary>
public enum MutationFamily
{
    None,
    Damage,
    Deflect,
    Support,
    Special
}
