namespace Dorradex.Managers
{
    /// <summary>
    /// Publish/subscribe contract of the game's event bus: handlers are keyed by event type.
    /// </summary>
    public interface IEventBus
    {
        void Publish<T>(T eventData) where T : Event;

        void Subscribe<T>(EventHandler<T> eventHandler) where T : Event;

        void Unsubscribe<T>(EventHandler<T> eventHandler) where T : Event;
    }
}
