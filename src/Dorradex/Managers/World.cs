namespace Dorradex.Managers
{
    /// <summary>
    /// World a run is in; the playable worlds come first because the value indexes per-world lists.
    /// </summary>
    public enum World
    {
        BLOOD,
        POISON,
        LASER,
        NEST,
        DUST,
        FACTORY,
        FINAL,
        NO_WORLD
    }
}
