// Stand-in for Unity's UnityEngine.Timeline.ITimelineClipAsset: a clip's asset that tells what the clip allows.
namespace UnityEngine.Timeline
{
    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }
}
