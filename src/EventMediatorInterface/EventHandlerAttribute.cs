using System;

namespace Torrimex.Obdatra.EventMediatorInterface
{
    /// <summary>
    /// Marks a subscriber's method that handles one publishable event; the method takes the
    /// event's values as its arguments. Asynchronous handlers run on the thread pool, the others
    /// before Publish returns.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class EventHandlerAttribute : Attribute
    {
        private readonly Type _EventType;
        private readonly bool _Asynchronous;

        public EventHandlerAttribute(Type eventType, bool asynchronous = true)
        {
            _EventType = eventType;
            _Asynchronous = asynchronous;
        }

        public Type EventType
        {
            get { return _EventType; }
        }

        public bool Asynchronous
        {
            get { return _Asynchronous; }
        }
    }
}
