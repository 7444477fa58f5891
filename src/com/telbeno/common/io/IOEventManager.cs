/*
 * Event bus for IO devices. Devices call dispatch from any thread; dispatch logs the event type,
 * with its data as JSON when present, at debug level and then enqueues the event in a
 * ConcurrentQueue. The consumer calls ProcessEvents, which dequeues in FIFO order and passes each
 * event to a copy of the registered callbacks, logging callback exceptions so that delivery
 * continues. The generic dispatch overloads differ only in casting the data to T before
 * serializing it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using com.telbeno.common.log;
using com.telbeno.common.utils;

namespace com.telbeno.common.io
{
    /// <summary>
    /// As a struct, each event is copied per callback, but Data still refers to one shared object.
    /// </summary>
    public struct IOEvent
    {
        public IOEvent(IOEventType eventType, object data = null)
        {
            EventType = eventType;
            Data = data;
        }
        
        public IOEventType EventType { get; }
        public object Data { get; }

        public override string ToString()
        {
            return "IOEvent:" + EventType;
        }
    }
    
    public class IOEventManager
    {
        private readonly ILog logger = LoggerFactory.getLogger(typeof(IOEventManager));
        protected ConcurrentQueue<IOEvent> events = new ConcurrentQueue<IOEvent>();
        /// <summary>
        /// Protected, so a subclass overriding ProcessEvents can reach the queue and the callbacks.
        /// </summary>
        protected List<Action<IOEvent>> eventCallbacks = new List<Action<IOEvent>>();

        public void registerCallback(Action<IOEvent> eventCallback)
        {
            eventCallbacks.Add(eventCallback);
        }

        public void unregisterCallback(Action<IOEvent> eventCallback)
        {
            eventCallbacks.Remove(eventCallback);
        }

        public virtual void ProcessEvents()
        {
            // The count is checked on every pass, so events dispatched by callbacks during
            // processing are delivered in the same call; a callback that always dispatches keeps
            // this loop running.
            while (events.Count > 0)
            {
                if (events.TryDequeue(out var currEvent))
                {
                    foreach (var eventCallback in eventCallbacks.GetRange(0, eventCallbacks.Count))
                        try
                        {
                            eventCallback(currEvent);
                        }
                        catch (Exception e)
                        {
                            logger.EXCEPTION(LogCategory.EVENT, e);
                        }
                }
            }
        }

        public void dispatch(IOEvent gameEvent)
        {
            string logString = gameEvent.EventType.ToString();
            // Null data logs only the type name. If serialization throws, ToString is used
            // instead, and a null JSON result adds nothing.
            if (gameEvent.Data != null)
            {
                try
                {
                    var json = JsonUtils.toJson(gameEvent.Data);
                    
                    if (json != null)
                    {
                        logString += " " + json;
                    }
                }
                catch (Exception)
                {
                    logString += " " + gameEvent.Data.ToString();
                }
                
            }
            // Logging happens on the dispatching thread, before the event is queued.
            logger.DEBUG(LogCategory.EVENT, logString);
            
            events.Enqueue(gameEvent);
        }
        
        public void dispatch<T>(IOEvent gameEvent)
        {
            string logString = gameEvent.EventType.ToString();
            if (gameEvent.Data != null)
            {
                try
                {
                    // If Data is not a T, the cast throws InvalidCastException, which falls
                    // through to the ToString fallback.
                    var json = JsonUtils.toJson((T)gameEvent.Data);

                    if (json != null)
                    {
                        logString += " " + json;
                    }
                }
                catch (Exception)
                {
                    logString += " " + gameEvent.Data.ToString();
                }
            }

            logger.DEBUG(LogCategory.EVENT, logString);

            events.Enqueue(gameEvent);
        }

        public void dispatch(IOEventType type, object data = null)
        {
            dispatch(new IOEvent(type, data));
        }
        
        /// <summary>
        /// The class constraint lets data default to null, and the event goes through the typed
        /// logging path.
        /// </summary>
        public void dispatch<T>(IOEventType type, T data = null) where T : class
        {
            dispatch<T>(new IOEvent(type, data));
        }
    }
}
