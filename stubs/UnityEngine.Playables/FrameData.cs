// Stand-in for Unity's UnityEngine.Playables.FrameData: what a graph's frame gives each playable.
namespace UnityEngine.Playables
{
    public struct FrameData
    {
        public float deltaTime { get; internal set; }

        public float weight { get; internal set; }
    }
}
