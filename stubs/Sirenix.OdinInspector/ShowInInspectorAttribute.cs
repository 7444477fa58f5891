// Stand-in for Odin Inspector's Sirenix.OdinInspector.ShowInInspectorAttribute: shows a member that is not serialized (inspector only; does nothing here).
using System;

namespace Sirenix.OdinInspector
{
    public class ShowInInspectorAttribute : Attribute
    {
    }
}
