// Stand-in for Unity's UnityEngine.Scripting.PreserveAttribute (keeps code from stripping; does nothing here).
using System;

namespace UnityEngine.Scripting
{
    public class PreserveAttribute : Attribute
    {
    }
}
