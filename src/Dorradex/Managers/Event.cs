/*
 * Base type for bus events, stamping each with its UTC creation time.
 */
using System;

namespace Dorradex.Managers
{
    public abstract class Event
    {
        public DateTime PublishingTime { get; }

        protected Event()
        {
            PublishingTime = DateTime.UtcNow;
        }
    }
}
