// Stand-in for NaughtyAttributes' ButtonAttribute: draws a method as a button (inspector only; does nothing here).
using System;

namespace NaughtyAttributes
{
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string text = null, EButtonEnableMode enabledMode = EButtonEnableMode.Always)
        {
        }
    }
}
