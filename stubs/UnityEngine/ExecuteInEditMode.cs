// Stand-in for Unity's UnityEngine.ExecuteInEditMode (inspector/editor only; does nothing here).
using System;

namespace UnityEngine
{
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
