// Stand-in for Unity's UnityEngine.RequireComponent (named with the Attribute suffix, so that both [RequireComponent] and [RequireComponentAttribute], which the files use, compile): AddComponent adds the named components first when missing.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponentAttribute : Attribute
    {
        internal readonly Type[] types;

        public RequireComponentAttribute(Type requiredComponent)
        {
            types = new[] { requiredComponent };
        }

        public RequireComponentAttribute(Type requiredComponent, Type requiredComponent2)
        {
            types = new[] { requiredComponent, requiredComponent2 };
        }
    }
}
