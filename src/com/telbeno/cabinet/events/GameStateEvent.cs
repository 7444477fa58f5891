/*
 * Holds an immutable GameEventType and an optional payload; ToString reports only the type, after
 * a GameStateEvent prefix.
 */
namespace com.telbeno.cabinet.events
{
    public class GameStateEvent
    {
        public GameStateEvent(GameEventType eventType, object data = null)
        {
            EventType = eventType;
            Data = data;
        }

        public GameEventType EventType { get; }
        public object Data { get; }

        public override string ToString()
        {
            return "GameStateEvent:" + EventType;
        }
    }
}
