// Stand-in for Unity's EventModifiers: the modifier-key bits, with Unity's values.
namespace UnityEngine
{
    [System.Flags]
    public enum EventModifiers
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4,
    }
}
