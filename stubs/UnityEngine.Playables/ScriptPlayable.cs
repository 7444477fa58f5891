// Stand-in for Unity's UnityEngine.Playables.ScriptPlayable<T>: a playable run by a PlayableBehaviour of type T.
using System;
using System.Reflection;

namespace UnityEngine.Playables
{
    public struct ScriptPlayable<T> : IPlayable where T : class, IPlayableBehaviour, new()
    {
        static readonly MethodInfo Copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        readonly PlayableHandle handle;

        ScriptPlayable(PlayableHandle handle)
        {
            this.handle = handle;
        }

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
        {
            return Create(graph, null, inputCount);
        }

        // The behaviour is a copy of the template (a new one without it); its OnPlayableCreate runs.
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            T behaviour = template == null ? new T() : (T)Copy.Invoke(template, null);
            var playable = new ScriptPlayable<T>(new PlayableHandle(graph, behaviour as PlayableBehaviour, inputCount));
            (behaviour as PlayableBehaviour)?.OnPlayableCreate(playable);
            return playable;
        }

        public PlayableHandle GetHandle()
        {
            return handle;
        }

        public T GetBehaviour()
        {
            return handle?.behaviour as T;
        }

        public static implicit operator Playable(ScriptPlayable<T> playable)
        {
            return new Playable(playable.handle);
        }

        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            PlayableHandle h = playable.GetHandle();
            if (h != null && !(h.behaviour is T)) throw new InvalidCastException("Incompatible playable: its behaviour is not a " + typeof(T).Name);
            return new ScriptPlayable<T>(h);
        }
    }
}
