/*
 * Subscribe scans a subscriber's instance methods, public and non-public, for
 * EventHandlerAttribute and stores each subscriber and method pair in one shared list; Unsubscribe
 * drops every pair for that object by reference. Publish copies the list under the lock, keeps the
 * handlers whose attribute names the published event's exact runtime type, and invokes each with
 * the event's Values, on the thread pool or inline as the attribute says.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

using Torrimex.Obdatra.EventMediatorInterface;
using Torrimex.Toolkit.ExceptionManagement;

namespace Torrimex.Obdatra.EventMediator
{
    /// <summary>
    /// Calls the subscribers' methods marked [EventHandler(typeof(E))] with the values of each
    /// published E.
    /// </summary>
    public static class EventMediatorFacade
    {
        private static readonly List<KeyValuePair<object, MethodInfo>> _Handlers = new List<KeyValuePair<object, MethodInfo>>();

        public static void Subscribe(object subscriber)
        {
            lock (_Handlers)
            {
                // GetMethods also returns inherited public methods; subscribing the same object
                // twice stores its pairs twice, so each handler then runs twice per publish.
                foreach (MethodInfo method in subscriber.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (method.IsDefined(typeof(EventHandlerAttribute), false))
                    {
                        _Handlers.Add(new KeyValuePair<object, MethodInfo>(subscriber, method));
                    }
                }
            }
        }

        public static void Unsubscribe(object subscriber)
        {
            lock (_Handlers)
            {
                _Handlers.RemoveAll(handler => handler.Key == subscriber);
            }
        }

        public static void Publish(PublishableEvent publishedEvent)
        {
            List<KeyValuePair<object, MethodInfo>> handlers;
            lock (_Handlers)
            {
                // Copying under the lock lets handlers run outside it and lets them subscribe or
                // unsubscribe while the loop runs.
                handlers = new List<KeyValuePair<object, MethodInfo>>(_Handlers);
            }
            foreach (KeyValuePair<object, MethodInfo> handler in handlers)
            {
                EventHandlerAttribute attribute = handler.Value.GetCustomAttribute<EventHandlerAttribute>();
                // Exact type match: a handler for a base event type is not called for a derived
                // event.
                if (attribute.EventType != publishedEvent.GetType())
                {
                    continue;
                }
                KeyValuePair<object, MethodInfo> call = handler;
                Action invoke = delegate
                {
                    try
                    {
                        // Values becomes the method's argument list, so its count and types must
                        // match the parameters; an exception thrown inside the handler arrives
                        // wrapped and is passed on unwrapped to ExceptionManager.
                        call.Value.Invoke(call.Key, publishedEvent.Values);
                    }
                    catch (TargetInvocationException e)
                    {
                        ExceptionManager.Publish(e.InnerException);
                    }
                };
                if (attribute.Asynchronous)
                {
                    // Publish returns without waiting, and asynchronous handlers run in no set
                    // order.
                    Task.Run(invoke);
                }
                else
                {
                    invoke();
                }
            }
        }
    }
}
