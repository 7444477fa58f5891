// Stand-in for Unity's UnityEngine.DisallowMultipleComponent (inspector/editor only; does nothing here).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }
}
