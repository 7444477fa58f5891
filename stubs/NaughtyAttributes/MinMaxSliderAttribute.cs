// Stand-in for NaughtyAttributes' MinMaxSliderAttribute: draws a Vector2 as a range slider (inspector only; does nothing here).
using System;

namespace NaughtyAttributes
{
    public class MinMaxSliderAttribute : Attribute
    {
        public MinMaxSliderAttribute(float minValue, float maxValue)
        {
        }
    }
}
