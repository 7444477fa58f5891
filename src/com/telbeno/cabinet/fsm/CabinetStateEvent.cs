/*
 * An immutable state event carrying a type, a payload and the Guid of the request it answers,
 * which behaviours compare with their stored step Guids.
 */
using com.telbeno.common.utils;
using System;

namespace com.telbeno.cabinet.fsm
{
    public class CabinetStateEvent
    {
        public CabinetStateEvent(CabinetStateEventType eventType, object data, Guid id)
        {
            EventType = eventType;
            Data = data;
            Id = id;
        }

        public CabinetStateEventType EventType { get; }
        public object Data { get; }

        public Guid Id { get; }

        public override string ToString()
        {
            // Null Data leaves an empty tail.
            return EventType.ToString() + " " + Id + " " + (Data == null ? "" : JsonUtils.toJson(Data));
        }
    }
}
