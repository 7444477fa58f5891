// Stand-in for Unity's AudioSource: holds its clip and volume; Play plays nothing.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        public void Play()
        {
        }
    }
}
