/*
 * Serializable UnityEvent carrying a string, so it can be an inspector field.
 */
using UnityEngine.Events;

namespace Scriptable.Events
{
    [System.Serializable]
    public class UnityStringEvent : UnityEvent<string>
    {
    }
}
