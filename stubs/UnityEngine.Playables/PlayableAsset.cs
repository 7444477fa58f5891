// Stand-in for Unity's UnityEngine.Playables.PlayableAsset: an asset that builds the playables a director plays.
namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

        // Seconds the asset plays; without a length of its own, it plays on for ever.
        public virtual double duration => double.PositiveInfinity;
    }
}
