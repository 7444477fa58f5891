// Stand-in for NaughtyAttributes' ReadOnlyAttribute: shows a field greyed out (inspector only; does nothing here).
using System;

namespace NaughtyAttributes
{
    public class ReadOnlyAttribute : Attribute
    {
    }
}
