/*
 * Wraps another IEventBus and forwards each publish, subscribe and unsubscribe call to it
 * unchanged, so it can stand in wherever an IEventBus is expected.
 */
using UnityEngine;

namespace Dorradex.Managers
{
    public class EventBusLogger : IEventBus
    {
        private readonly IEventBus eventBus;

        /// <summary>
        /// The wrapped bus is kept as given and receives all three operations.
        /// </summary>
        public EventBusLogger(IEventBus eventBus)
        {
            this.eventBus = eventBus;
        }

        public void Publish<EventType>(EventType eventData) where EventType : Event
        {
            eventBus.Publish(eventData);
        }

        public void Subscribe<EventType>(EventHandler<EventType> eventHandler) where EventType : Event
        {
            eventBus.Subscribe(eventHandler);
        }

        public void Unsubscribe<EventType>(EventHandler<EventType> eventHandler) where EventType : Event
        {
            eventBus.Unsubscribe(eventHandler);
        }
    }
}
