// Stand-in for Unity's UnityEngine.Serialization.FormerlySerializedAsAttribute (renames of serialized fields; does nothing here).
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName)
        {
        }
    }
}
