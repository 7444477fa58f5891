// Stand-in for Unity's UnityEngine.RangeAttribute (inspector/editor only; does nothing here).
using System;

namespace UnityEngine
{
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }
}
