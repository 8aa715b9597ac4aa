/// <summary>
/// One running altered state on the player: its id, strength in percent and duration.
/// </summary>
public struct AlteredState
{
    public int id;
    public int percent;
    public float duration;
}
