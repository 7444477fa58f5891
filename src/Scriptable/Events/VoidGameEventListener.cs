/*
 * Listener for VoidEvent assets; its parameterless Invoke fires the response with the default Void
 * value.
 */
namespace Scriptable.Events
{
    public class VoidGameEventListener : GameEventListener<Void, VoidEvent>
    {
        public void Invoke()
        {
            Invoke(default);
        }
    }
}
