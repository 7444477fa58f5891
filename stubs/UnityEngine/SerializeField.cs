// Stand-in for Unity's UnityEngine.SerializeField attribute (inspector only; does nothing here).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
