/*
 * Queues game events from any thread and delivers them on whichever thread calls ProcessEvents.
 * dispatch writes a debug log line with the payload as JSON, then enqueues the event.
 * ProcessEvents drains the queue, calling each registered callback in registration order. While
 * processing is set, registration changes wait in two pending lists and are merged after each
 * event, so the list being iterated does not change under the loop.
 */
using com.telbeno.common.log;
using com.telbeno.common.utils;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text.Json;

namespace com.telbeno.cabinet.events
{
    public class GameEventManager
    {
        private readonly ILog logger = LoggerFactory.getLogger(typeof(GameEventManager));

        /// <summary>
        /// One array is reused for the no-payload log call and overwritten on each such dispatch.
        /// </summary>
        private object[] logSingleArg = new object[1];

        private bool processing = false;
        private ConcurrentQueue<GameEvent> events = new ConcurrentQueue<GameEvent>();
        private List<Action<GameEvent>> eventCallbacks = new List<Action<GameEvent>>();
        private List<Action<GameEvent>> eventsToAddCallbacks = new List<Action<GameEvent>>();
        private List<Action<GameEvent>> eventsToRemoveCallbacks = new List<Action<GameEvent>>();

        public void registerCallback(Action<GameEvent> eventCallback)
        {
            // A callback registered during ProcessEvents misses the event in progress and first
            // runs for the next one. Registering the same callback twice makes it run twice per
            // event.
            lock (this)
            {
                if (processing)
                    eventsToAddCallbacks.Add(eventCallback);
                else
                    eventCallbacks.Add(eventCallback);
            }
        }

        public void unregisterCallback(Action<GameEvent> eventCallback)
        {
            lock (this)
            {
                // List.Remove drops only the first matching entry, so a callback registered twice
                // needs two calls to remove it.
                if (processing)
                    eventsToRemoveCallbacks.Add(eventCallback);
                else
                    eventCallbacks.Remove(eventCallback);
            }
        }

        public void ProcessEvents()
        {
            lock (this)
                processing = true;

            while (events.Count > 0)
            {
                GameEvent gameEvent;

                if (!events.TryDequeue(out gameEvent))
                    continue;

                for (int i = 0; i < eventCallbacks.Count; i++)
                {
                    try
                    {
                        // Each callback is isolated: its exception is logged, and the remaining
                        // callbacks still receive the event.
                        eventCallbacks[i](gameEvent);
                    }
                    catch (Exception exception)
                    {
                        logger.EXCEPTION(LogCategory.EXCEPTION, exception);
                    }
                }

                lock (this)
                {
                    // Removals are applied before additions, so a callback unregistered and then
                    // registered during the same event ends up present.
                    for (int i = 0; i < eventsToRemoveCallbacks.Count; i++)
                        eventCallbacks.Remove(eventsToRemoveCallbacks[i]);

                    for (int i = 0; i < eventsToAddCallbacks.Count; i++)
                        eventCallbacks.Add(eventsToAddCallbacks[i]);

                    eventsToAddCallbacks.Clear();
                    eventsToRemoveCallbacks.Clear();
                }
            }
            processing = false;
        }

        public void dispatch(GameEvent gameEvent)
        {
            if(gameEvent.Data != null)
            {
                try
                {
                    // The payload goes through System.Text.Json first; if that throws, the
                    // exception is logged and JsonUtils.toJsonNewton is tried instead.
                    string serializedData = JsonSerializer.Serialize(gameEvent.Data);

                    logger.DEBUG(
                        LogCategory.GAME_EVENTS, gameEvent.EventType, " ", serializedData
                    );

                }
                catch(Exception exception)
                {
                    logger.EXCEPTION(
                        LogCategory.GAME_EVENTS, exception, "FAILED TO SERIALIZE: " + gameEvent.EventType
                    );
                    string newton = JsonUtils.toJsonNewton(gameEvent.Data);
                    logger.DEBUG(
                        LogCategory.GAME_EVENTS, gameEvent.EventType, " ", newton
                    );
                }
            }
            else
            {
                logSingleArg[0] = gameEvent.EventType;
                logger.DEBUG(LogCategory.GAME_EVENTS, logSingleArg);
            }

            events.Enqueue(gameEvent);
        }

        /// <summary>
        /// Casts Data to T before serializing; a failed cast or serializer error falls back to
        /// Data.ToString(). This overload logs under EVENTS, whereas the non-generic dispatch uses
        /// GAME_EVENTS.
        /// </summary>
        public void dispatch<T>(GameEvent gameEvent)
        {
            string messageToLog = gameEvent.EventType.ToString();
            if(gameEvent.Data != null)
            {
                try
                {
                    string serializedData = JsonUtils.toJson<T>((T)gameEvent.Data);
                    // A null result leaves only the event type in the message.
                    if(serializedData != null)
                        messageToLog = messageToLog + " " + serializedData;
                }
                catch(Exception)
                {
                    messageToLog = messageToLog + " " + gameEvent.Data.ToString();
                }
            }

            logger.DEBUG(LogCategory.EVENTS, messageToLog);
            events.Enqueue(gameEvent);
        }

        public void dispatch(GameEventType type, object data = null)
        {
            dispatch(new GameEvent(type, data));
        }

        public void dispatch(GameEventType type, object data, Guid id)
        {
            dispatch(new GameEvent(type, data, id));
        }

        public void dispatch<T>(GameEventType type, T data, Guid id) where T : class
        {
            dispatch<T>(new GameEvent(type, data, id));
        }

        public void dispatch<T>(GameEventType type, T data = null) where T : class
        {
            dispatch<T>(new GameEvent(type, data));
        }
    }
}
