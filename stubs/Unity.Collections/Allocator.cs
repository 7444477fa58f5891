// Stand-in for Unity's Collections.Allocator: how long a native array's memory lives.
namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4
    }
}
