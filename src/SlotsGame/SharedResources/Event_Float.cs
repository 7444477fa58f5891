/*
 * Serializable UnityEvent taking one float, so listeners bind in inspectors.
 */
using System;
using UnityEngine.Events;

namespace SlotsGame.SharedResources
{
    [Serializable]
    public class Event_Float : UnityEvent<float> { }
}
