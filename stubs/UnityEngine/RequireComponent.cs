// Stand-in for Unity's UnityEngine.RequireComponent: AddComponent adds the named components first when missing.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;

        public RequireComponent(Type requiredComponent)
        {
            types = new[] { requiredComponent };
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            types = new[] { requiredComponent, requiredComponent2 };
        }
    }
}
