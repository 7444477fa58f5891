/*
 * Serializable UnityEvent taking one Data_Generic, for inspector-bound listeners.
 */
using System;
using UnityEngine.Events;

namespace SlotsGame.SharedResources
{
    [Serializable]
    public class Event_Generic : UnityEvent<Data_Generic> { }
}
