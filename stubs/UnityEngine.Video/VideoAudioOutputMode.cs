// Stand-in for Unity's UnityEngine.Video.VideoAudioOutputMode: where a VideoPlayer would send its sound.
namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode
    {
        None,
        AudioSource,
        Direct,
        APIOnly
    }
}
