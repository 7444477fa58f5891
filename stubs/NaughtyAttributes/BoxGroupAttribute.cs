// Stand-in for NaughtyAttributes' BoxGroupAttribute: draws fields in a named box (inspector only; does nothing here).
using System;

namespace NaughtyAttributes
{
    public class BoxGroupAttribute : Attribute
    {
        public BoxGroupAttribute(string name = "")
        {
        }
    }
}
