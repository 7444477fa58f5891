// Stand-in for Unity's UnityEngine.Playables.IPlayableBehaviour: what a ScriptPlayable's behaviour is.
namespace UnityEngine.Playables
{
    public interface IPlayableBehaviour
    {
    }
}
