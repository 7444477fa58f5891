// Stand-in for Odin Inspector's Sirenix.OdinInspector.ReadOnlyAttribute: shows a member greyed out (inspector only; does nothing here).
using System;

namespace Sirenix.OdinInspector
{
    public class ReadOnlyAttribute : Attribute
    {
    }
}
