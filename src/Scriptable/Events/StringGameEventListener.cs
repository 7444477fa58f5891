/*
 * Listener component that forwards StringEvent values to its UnityEvent response.
 */
namespace Scriptable.Events
{
    public class StringGameEventListener : GameEventListener<string, StringEvent>
    {
    }
}
