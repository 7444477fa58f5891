/*
 * Listener component that forwards FloatEvent values to its UnityEvent response.
 */
namespace Scriptable.Events
{
    public class FloatGameEventListener : GameEventListener<float, FloatEvent>
    {
    }
}
