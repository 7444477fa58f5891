// Stand-in for Unity's AudioClip: a sound asset; the player has none to load.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }
}
