/*
 * Listener component that forwards BoolEvent values to its UnityEvent response.
 */
namespace Scriptable.Events
{
    public class BoolGameEventListener : GameEventListener<bool, BoolEvent>
    {
    }
}
