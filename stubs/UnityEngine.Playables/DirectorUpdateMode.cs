// Stand-in for Unity's UnityEngine.Playables.DirectorUpdateMode: which clock moves a director's time.
namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode
    {
        DSPClock,
        GameTime,
        UnscaledGameTime,
        Manual
    }
}
