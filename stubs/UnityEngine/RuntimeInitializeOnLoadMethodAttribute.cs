// Stand-in for Unity's UnityEngine.RuntimeInitializeOnLoadMethodAttribute: the player loop calls such static methods before the first Start.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
    }
}
