/*
 * Listener component that forwards TransformEvent values to its UnityEvent response.
 */
using UnityEngine;

namespace Scriptable.Events
{
    public class TransformGameEventListener : GameEventListener<Transform, TransformEvent>
    {
    }
}
