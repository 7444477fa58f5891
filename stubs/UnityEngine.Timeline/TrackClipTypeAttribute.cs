// Stand-in for Unity's UnityEngine.Timeline.TrackClipTypeAttribute: names the clip types a track takes (editor only; does nothing here).
using System;

namespace UnityEngine.Timeline
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public TrackClipTypeAttribute(Type clipClass)
        {
        }
    }
}
