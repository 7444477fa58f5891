// Stand-in for Unity's UnityEngine.Playables.IPlayable: a node of a PlayableGraph (Playable, ScriptPlayable<T>).
namespace UnityEngine.Playables
{
    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }
}
