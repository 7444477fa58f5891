/*
 * Serializable UnityEvent carrying a GameObject, so it can be an inspector field.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Scriptable.Events
{
    [System.Serializable]
    public class UnityGameObjectEvent : UnityEvent<GameObject>
    {
    }
}
