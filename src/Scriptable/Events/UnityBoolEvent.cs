/*
 * Serializable UnityEvent carrying a bool, so it can be an inspector field.
 */
using UnityEngine.Events;

namespace Scriptable.Events
{
    [System.Serializable]
    public class UnityBoolEvent : UnityEvent<bool>
    {
    }
}
