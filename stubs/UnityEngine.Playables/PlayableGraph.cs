// Stand-in for Unity's UnityEngine.Playables.PlayableGraph: the playables a director built from its asset; Evaluate runs a frame of them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        internal sealed class Data
        {
            internal readonly List<PlayableHandle> nodes = new List<PlayableHandle>();
            internal Action<float> evaluate;
            internal bool destroyed;
            internal Playable root;
        }

        readonly Data data;

        PlayableGraph(Data data)
        {
            this.data = data;
        }

        public static PlayableGraph Create()
        {
            return new PlayableGraph(new Data());
        }

        internal Action<float> evaluator
        {
            set { data.evaluate = value; }
        }

        internal IEnumerable<PlayableHandle> nodes => data.nodes;

        // The playable the director built from its asset; the graph has one root.
        internal Playable root
        {
            set { data.root = value; }
        }

        public Playable GetRootPlayable(int index)
        {
            return index == 0 && data != null ? data.root : default;
        }

        internal void Add(PlayableHandle node)
        {
            data?.nodes.Add(node);
        }

        public bool IsValid()
        {
            return data != null && !data.destroyed;
        }

        public void Evaluate()
        {
            Evaluate(0f);
        }

        // Moves the graph's time on by deltaTime and runs its playables for it.
        public void Evaluate(float deltaTime)
        {
            if (IsValid()) data.evaluate?.Invoke(deltaTime);
        }

        public void Destroy()
        {
            if (data != null) data.destroyed = true;
        }
    }
}
