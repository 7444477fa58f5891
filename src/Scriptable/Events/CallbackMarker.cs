using System;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Object = UnityEngine.Object;

namespace Scriptable.Events
{
    /// <summary>
    /// A timeline marker sent to the notification receivers when playback passes it: the receiver
    /// that is its target handles it, with data as the value to pass on.
    /// </summary>
    [Serializable]
    public class CallbackMarker : Marker, INotification
    {
        public Object target;

        public object data;
    }
}
