// Stand-in for Unity's UnityEngine.TextAreaAttribute (inspector/editor only; does nothing here).
using System;

namespace UnityEngine
{
    public sealed class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }
}
