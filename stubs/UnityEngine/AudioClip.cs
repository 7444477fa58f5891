// Stand-in for Unity's UnityEngine.AudioClip: an imported sound's length. The player ships no sound, so it has no samples unless set.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; set; }

        public int frequency { get; set; }

        public float length => frequency > 0 ? (float)samples / frequency : 0f;
    }
}
