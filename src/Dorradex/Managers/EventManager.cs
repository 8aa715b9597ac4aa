/*
 * Event bus that keeps handler lists per exact event type. Publish copies the handlers for the
 * type and invokes them after yielding, so callers return before any handler runs. Subscribe
 * ignores duplicates, and Unsubscribe drops a type's entry once its last handler is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace Dorradex.Managers
{
    public class EventManager : MonoBehaviour, IEventBus
    {
        /// <summary>
        /// Keyed by the exact generic type, so handlers of a base event type do not see derived
        /// events.
        /// </summary>
        private readonly Dictionary<Type, List<Delegate>> eventHandlers;

        public static EventManager Instance;

        private void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(this.gameObject);
                return;
            }

            Instance = this;
        }

        public EventManager()
        {
            eventHandlers = new Dictionary<Type, List<Delegate>>();
        }

        /// <summary>
        /// async void: exceptions from handlers are not returned to the caller.
        /// </summary>
        public async void Publish<EventType>(EventType eventData) where EventType : Event
        {

            if (eventData == null) return;
            if (!eventHandlers.ContainsKey(typeof(EventType))) return;

            // The copy is taken before yielding, so subscriptions or removals made during dispatch
            // do not affect this publish.
            List<EventHandler<EventType>> handlers = eventHandlers[typeof(EventType)].Select(item => item as EventHandler<EventType>).ToList();

            if (handlers == null || handlers.Count == 0) return;
            await Task.Yield();

            foreach (EventHandler<EventType> eventHandler in handlers)
            {
                eventHandler?.Invoke(eventData);
            }
        }

        public void Subscribe<EventType>(EventHandler<EventType> eventHandler) where EventType : Event
        {
            if (!eventHandlers.ContainsKey(typeof(EventType)))
            {
                eventHandlers[typeof(EventType)] = new List<Delegate>();
            }

            List<Delegate> handlers = eventHandlers[typeof(EventType)];

            if (!handlers.Contains(eventHandler))
            {
                handlers.Add(eventHandler);
            }
        }

        public void Unsubscribe<EventType>(EventHandler<EventType> eventHandler) where EventType : Event
        {
            if (!eventHandlers.ContainsKey(typeof(EventType))) return;

            List<Delegate> handlers = eventHandlers[typeof(EventType)];

            if (handlers.Contains(eventHandler))
            {
                handlers.Remove(eventHandler);
            }

            // Removing the empty list makes later Publish calls for this type return at the key
            // check.
            if (handlers.Count == 0)
            {
                eventHandlers.Remove(typeof(EventType));
            }
        }
    }
}
