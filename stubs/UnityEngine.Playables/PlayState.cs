// Stand-in for Unity's UnityEngine.Playables.PlayState.
namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing
    }
}
