// Stand-in for Unity's UnityEngine.PropertyAttribute: the base of attributes that change a field's inspector drawing (editor only; does nothing here).
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
    }
}
