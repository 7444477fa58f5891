// Stand-in for Unity's UnityEngine.HideInInspector (inspector/editor only; does nothing here).
using System;

namespace UnityEngine
{
    public sealed class HideInInspector : Attribute
    {
    }
}
