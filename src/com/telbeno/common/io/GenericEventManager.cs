/*
 * Generic queued event bus. dispatch only enqueues into a ConcurrentQueue, and ProcessEvents
 * drains it on the caller's thread, handing each event to every registered callback in
 * registration order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using com.telbeno.common.log;

namespace com.telbeno.common.io
{
    public class GenericEvent<T> 
    {
        public GenericEvent(T eventType, object data = null)
        {
            EventType = eventType;
            Data = data;
        }
        
        public T EventType { get; }
        public object Data { get; }

        public override string ToString()
        {
            // For example, an enum value A gives "Event<EnumName> A".
            return "Event<" + EventType.GetType().Name + "> " + EventType;

        }
    }
    
    public class GenericEventManager<T, U> where T : GenericEvent<U>
    {
        private readonly ILog logger = LoggerFactory.getLogger(typeof(GenericEventManager<T,U>));
        private ConcurrentQueue<T> events = new ConcurrentQueue<T>();
        private List<Action<T>> eventCallbacks = new List<Action<T>>();

        public void registerCallback(Action<T> eventCallback)
        {
            eventCallbacks.Add(eventCallback);
        }

        public void unregisterCallback(Action<T> eventCallback)
        {
            // List.Remove drops only the first matching delegate, so a callback registered twice
            // stays registered once.
            eventCallbacks.Remove(eventCallback);
        }

        public void ProcessEvents()
        {
            while (events.Count > 0)
            {
                if (events.TryDequeue(out var currEvent))
                {
                    // GetRange takes a copy, so callbacks can register or unregister during
                    // delivery, with the change applying from the next event. An exception in one
                    // callback is logged and the rest still run.
                    foreach (var eventCallback in eventCallbacks.GetRange(0, eventCallbacks.Count))
                        try
                        {
                            eventCallback(currEvent);
                        }
                        catch (Exception e)
                        {
                            logger.EXCEPTION(LogCategory.SYSTEM, e);
                        }
                }
            }
        }

        public void dispatch(T gameEvent)
        {
            events.Enqueue(gameEvent);
        }

        public void dispatch(U type, object data = null)
        {
            // This closes T's generic definition over U and calls its (type, data) constructor.
            // With T as GenericEvent<U>, it builds new GenericEvent<U>(type, data).
            var baseType = typeof(T).GetGenericTypeDefinition();
            var genericArguments = new[] { typeof(U) };
            
            var instance = Activator.CreateInstance(baseType.MakeGenericType(genericArguments), type, data) as T;
            
            dispatch(instance);
        }

    }
}
