/// <summary>
/// Side a damage source belongs to; it decides which hitboxes the source can hurt.
/// </summary>
public enum Source
{
    Player,
    Enemy,
    NotDefined,
    None = NotDefined
}
