// Stand-in for Unity's UnityEngine.PropertyAttribute: the base of the inspector's field attributes (does nothing here).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }
}
