/*
 * Serializable UnityEvent carrying a float, so it can be an inspector field.
 */
using UnityEngine.Events;

namespace Scriptable.Events
{
    [System.Serializable]
    public class UnityFloatEvent : UnityEvent<float>
    {
    }
}
