/*
 * Listener component that forwards IntEvent values to its UnityEvent response.
 */
namespace Scriptable.Events
{
    public class IntGameEventListener : GameEventListener<int, IntEvent>
    {
    }
}
