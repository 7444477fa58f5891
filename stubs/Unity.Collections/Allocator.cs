// Stand-in for Unity's Collections.Allocator: the lifetime of a native allocation.
namespace Unity.Collections
{
    public enum Allocator
    {
        Temp = 2,
        Persistent = 4
    }
}
