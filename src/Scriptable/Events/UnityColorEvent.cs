/*
 * Serializable UnityEvent carrying a Color, so it can be an inspector field.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Scriptable.Events
{
    [System.Serializable]
    public class UnityColorEvent : UnityEvent<Color>
    {
    }
}
