// Stand-in for Unity's UnityEngine.Playables.PlayableDirector: plays a PlayableAsset on the player's clock, wraps, holds or stops at its end, and
// raises stopped.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
        readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        PlayableGraph graph;
        Playable root;

        public PlayableAsset playableAsset { get; set; }

        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.Hold;

        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;

        public bool playOnAwake { get; set; } = true;

        public double initialTime { get; set; }

        public double time { get; set; }

        public double duration => playableAsset == null ? 0d : playableAsset.duration;

        public PlayState state { get; private set; } = PlayState.Paused;

        public PlayableGraph playableGraph => graph;

        public event Action<PlayableDirector> stopped;

        internal override void OnAwake()
        {
            if (playOnAwake && playableAsset != null) Play();
        }

        internal override void OnDestroying()
        {
            FrameTicker.Set(OnFrame, false);
            graph.Destroy();
            base.OnDestroying();
        }

        public void Play(PlayableAsset asset, DirectorWrapMode mode)
        {
            extrapolationMode = mode;
            Play(asset);
        }

        public void Play(PlayableAsset asset)
        {
            if (asset != playableAsset) graph.Destroy();
            playableAsset = asset;
            Play();
        }

        // Plays from the current time, building the graph first if there is none.
        public void Play()
        {
            if (playableAsset == null) return;
            if (!graph.IsValid()) RebuildGraph();
            state = PlayState.Playing;
            FrameTicker.Set(OnFrame, true);
        }

        public void Pause()
        {
            state = PlayState.Paused;
        }

        public void Resume()
        {
            if (graph.IsValid()) state = PlayState.Playing;
        }

        // Ends the playing: the graph goes, time goes back to the initial time and stopped is raised.
        public void Stop()
        {
            bool wasBuilt = graph.IsValid();
            FrameTicker.Set(OnFrame, false);
            state = PlayState.Paused;
            time = initialTime;
            if (!wasBuilt) return;
            foreach (PlayableHandle node in graph.nodes) node.behaviour?.OnGraphStop(new Playable(node));
            graph.Destroy();
            stopped?.Invoke(this);
        }

        // Runs the graph at the current time without moving it on.
        public void Evaluate()
        {
            if (playableAsset == null) return;
            if (!graph.IsValid()) RebuildGraph();
            Run(0f);
        }

        public void RebuildGraph()
        {
            graph.Destroy();
            if (playableAsset == null) return;
            graph = PlayableGraph.Create();
            graph.evaluator = Advance;
            root = playableAsset.CreatePlayable(graph, gameObject);
            graph.root = root;
            foreach (PlayableHandle node in graph.nodes) node.behaviour?.OnGraphStart(new Playable(node));
        }

        public void SetGenericBinding(Object key, Object value)
        {
            bindings[key] = value;
        }

        public Object GetGenericBinding(Object key)
        {
            return key != null && bindings.TryGetValue(key, out Object value) ? value : null;
        }


        void OnFrame()
        {
            if (state != PlayState.Playing || !isActiveAndEnabled || timeUpdateMode == DirectorUpdateMode.Manual) return;
            // Any mode but GameTime, DSPClock included, uses unscaled time here, whereas in Unity
            // DSPClock makes the director's time follow the audio system's DSP clock.
            float deltaTime = timeUpdateMode == DirectorUpdateMode.GameTime ? Time.deltaTime : Time.unscaledDeltaTime;
            graph.Evaluate(deltaTime * (float)root.GetSpeed());
        }

        // The graph's time moves on by deltaTime; at the end of the asset it wraps, holds or stops as extrapolationMode says.
        void Advance(float deltaTime)
        {
            time += deltaTime;
            double length = duration;
            bool end = false;
            if (time >= length)
            {
                switch (extrapolationMode)
                {
                    case DirectorWrapMode.Loop:
                        time = length > 0d ? time % length : 0d;
                        break;
                    case DirectorWrapMode.Hold:
                        time = length;
                        break;
                    default:
                        time = length;
                        end = true;
                        break;
                }
            }
            Run(deltaTime);
            if (end) Stop();
        }

        void Run(float deltaTime)
        {
            PlayableHandle handle = root.GetHandle();
            if (handle == null) return;
            handle.time = time;
            handle.Process(new FrameData { deltaTime = deltaTime, weight = 1f }, null);
        }
    }
}
