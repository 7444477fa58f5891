/*
 * Serializable UnityEvent carrying an int, so it can be an inspector field.
 */
using UnityEngine.Events;

namespace Scriptable.Events
{
    [System.Serializable]
    public class UnityIntEvent : UnityEvent<int>
    {
    }
}
