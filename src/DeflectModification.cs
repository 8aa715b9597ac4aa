/// <summary>
/// Whether a deflect may change a projectile's trajectory (other values: it may not).
/// </summary>
public enum DeflectModification
{
    Modify
}
