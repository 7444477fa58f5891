// Stand-in for Unity's UnityEngine.Playables.Playable: a node of a PlayableGraph with inputs, their weights and a local time.
namespace UnityEngine.Playables
{
    public struct Playable : IPlayable
    {
        readonly PlayableHandle handle;

        internal Playable(PlayableHandle handle)
        {
            this.handle = handle;
        }

        public static Playable Null => new Playable(null);

        public static Playable Create(PlayableGraph graph, int inputCount = 0)
        {
            return new Playable(new PlayableHandle(graph, null, inputCount));
        }

        public PlayableHandle GetHandle()
        {
            return handle;
        }
    }
}
