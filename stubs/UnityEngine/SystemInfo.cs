// Stand-in for Unity's SystemInfo: what the machine is, read from .NET where it can tell.
namespace UnityEngine
{
    public static class SystemInfo
    {
    }
}
