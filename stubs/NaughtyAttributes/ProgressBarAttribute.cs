// Stand-in for NaughtyAttributes' ProgressBarAttribute: draws a number as a bar (inspector only; does nothing here).
using System;

namespace NaughtyAttributes
{
    public class ProgressBarAttribute : Attribute
    {
        public ProgressBarAttribute(float maxValue, EColor color = EColor.Blue)
        {
        }
    }
}
