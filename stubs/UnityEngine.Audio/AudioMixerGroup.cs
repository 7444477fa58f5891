// Stand-in for Unity's UnityEngine.Audio.AudioMixerGroup: a group of a mixer that sources send their sound to.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }
}
