// Stand-in for Unity's UnityEngine.MinAttribute (inspector/editor only; does nothing here).
using System;

namespace UnityEngine
{
    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float min)
        {
        }
    }
}
