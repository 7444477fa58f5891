// Stand-in for Unity's Profiling.CustomSampler: there is no profiler, samples record nothing.
namespace UnityEngine.Profiling
{
    public class CustomSampler
    {
        public string name { get; private set; }

        public static CustomSampler Create(string name, bool collectGpuData = false)
        {
            return new CustomSampler { name = name };
        }

    }
}
