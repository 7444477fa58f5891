/*
 * Serializable UnityEvent carrying a Void value, so it can be an inspector field.
 */
using UnityEngine.Events;

namespace Scriptable.Events
{
    [System.Serializable]
    public class UnityVoidEvent : UnityEvent<Void>
    {
    }
}
