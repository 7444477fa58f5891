/*
 * Payload-free event asset whose parameterless Invoke sends the default Void value to every
 * listener.
 */
using UnityEngine;

namespace Scriptable.Events
{
    [CreateAssetMenu(fileName = "New Void Event", menuName = "Scriptable Events/Void")]
    public class VoidEvent : BaseGameEvent<Void>
    {
        public void Invoke()
        {
            Invoke(default);
        }
    }
}
