/*
 * An immutable value pairing a GameEventType with an optional payload and an id; the two-argument
 * constructor sets Id to Guid.Empty.
 */
using System;

namespace com.telbeno.cabinet.events
{
    public struct GameEvent
    {
        public GameEvent(GameEventType eventType, object data = null)
        {
            EventType = eventType;
            Data = data;
            Id = Guid.Empty;
        }

        public GameEvent(GameEventType eventType, object data, Guid id)
        {
            EventType = eventType;
            Data = data;
            Id = id;
        }

        public GameEventType EventType { get; }
        public object Data { get; }

        public Guid Id { get; }

        /// <summary>
        /// The text holds only the event type, not Data or Id.
        /// </summary>
        public override string ToString()
        {
            return "GameEvent:" + EventType;
        }
    }
}
