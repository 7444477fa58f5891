/*
 * Serializable UnityEvent carrying a Transform, so it can be an inspector field.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Scriptable.Events
{
    [System.Serializable]
    public class UnityTransformEvent : UnityEvent<Transform>
    {
    }
}
