// Stand-in for Unity's UnityEngine.Playables.PlayableHandle: the node behind a playable: its behaviour, inputs with their weights, and local time.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public sealed class PlayableHandle
    {
        internal PlayableBehaviour behaviour;
        internal readonly List<PlayableHandle> inputs = new List<PlayableHandle>();
        internal readonly List<float> weights = new List<float>();
        internal double time;
        // How fast the node's time runs against the graph's; 1 is normal speed.
        internal double speed = 1d;
        // What the node and its inputs drive (a track's binding), where it is set; else what its output passes on.
        internal object playerData;

        internal PlayableHandle(PlayableGraph graph, PlayableBehaviour behaviour, int inputCount)
        {
            this.behaviour = behaviour;
            for (int i = 0; i < inputCount; i++)
            {
                inputs.Add(null);
                weights.Add(0f);
            }
            graph.Add(this);
        }

        // A frame of the graph from this node: its PrepareFrame, then its inputs', then the ProcessFrame of the inputs and of this node.
        internal void Process(FrameData info, object outputData)
        {
            var self = new Playable(this);
            object data = playerData ?? outputData;
            behaviour?.PrepareFrame(self, info);
            foreach (PlayableHandle input in inputs) input?.Process(info, data);
            behaviour?.ProcessFrame(self, info, data);
        }
    }
}
