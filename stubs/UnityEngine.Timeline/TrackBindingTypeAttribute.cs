// Stand-in for Unity's UnityEngine.Timeline.TrackBindingTypeAttribute: names the type of object a track is bound to (editor only; does nothing here).
using System;

namespace UnityEngine.Timeline
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public TrackBindingTypeAttribute(Type type)
        {
        }
    }
}
