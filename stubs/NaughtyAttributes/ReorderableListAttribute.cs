// Stand-in for NaughtyAttributes' ReorderableListAttribute: draws a list that can be reordered (inspector only; does nothing here).
using System;

namespace NaughtyAttributes
{
    public class ReorderableListAttribute : Attribute
    {
    }
}
