// Stand-in for Unity's UnityEngine.Playables.PlayableBehaviour: the script of a playable, whose callbacks its graph calls as it runs.
namespace UnityEngine.Playables
{
    public abstract class PlayableBehaviour : IPlayableBehaviour
    {
        public virtual void OnPlayableCreate(Playable playable)
        {
        }

        public virtual void OnGraphStart(Playable playable)
        {
        }

        public virtual void OnGraphStop(Playable playable)
        {
        }

        public virtual void PrepareFrame(Playable playable, FrameData info)
        {
        }

        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
        }
    }
}
