// Stand-in for Unity's Profiling.Profiler: there is no profiler, the calls record nothing.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static void EndThreadProfiling() { }
    }
}
