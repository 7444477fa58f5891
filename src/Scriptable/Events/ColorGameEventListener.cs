/*
 * Listener component that forwards ColorEvent values to its UnityEvent response.
 */
using UnityEngine;

namespace Scriptable.Events
{
    public class ColorGameEventListener : GameEventListener<Color, ColorEvent>
    {
    }
}
