namespace Dorradex.Managers
{
    /// <summary>
    /// Handler of one bus event type.
    /// </summary>
    public delegate void EventHandler<T>(T eventData) where T : Event;
}
