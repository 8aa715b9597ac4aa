// Stand-in for Unity (UnityEngine.EventSystems): the data passed to the event handlers.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Data of a UI event, tied to the event system that sends it.
    /// </summary>
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
            this.eventSystem = eventSystem;
        }

        private readonly EventSystem eventSystem;
    }

    /// <summary>
    /// Data of a pointer event; the host fills the screen position and the movement since the last event.
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }
    }
}
