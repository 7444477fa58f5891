// Stand-in for Unity's UnityEngine.AudioListener: the ear of the scene and the master volume (nothing is heard).
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
