// Stand-in for Unity's UnityEngine.Video.VideoClip: an imported video's length and frames. The player ships no video, so these are 0 unless set.
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public double length { get; set; }

        public double frameRate { get; set; }

        public ulong frameCount => (ulong)(length * frameRate);
    }
}
