// Stand-in for NaughtyAttributes' HorizontalLineAttribute: draws a line above a field (inspector only; does nothing here).
using System;

namespace NaughtyAttributes
{
    public class HorizontalLineAttribute : Attribute
    {
        public HorizontalLineAttribute(float height = 2f, EColor color = EColor.Gray)
        {
        }
    }
}
