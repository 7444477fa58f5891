// Stand-in for Unity's UnityEngine.Playables.PlayableExtensions: a playable's inputs, their weights and its local time.
namespace UnityEngine.Playables
{
    public static class PlayableExtensions
    {
        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle()?.inputs.Count ?? 0;
        }

        public static Playable GetInput<U>(this U playable, int inputIndex) where U : struct, IPlayable
        {
            return new Playable(playable.GetHandle().inputs[inputIndex]);
        }

        public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable
        {
            return playable.GetHandle().weights[inputIndex];
        }

        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable
        {
            playable.GetHandle().weights[inputIndex] = weight;
        }

        /// <summary>
        /// Ignores sourceOutputIndex, since a node here has no output ports, whereas in Unity it
        /// picks which output of the source is connected.
        /// </summary>
        public static void ConnectInput<U, V>(this U playable, int inputIndex, V sourcePlayable, int sourceOutputIndex, float weight = 0f)
            where U : struct, IPlayable where V : struct, IPlayable
        {
            playable.GetHandle().inputs[inputIndex] = sourcePlayable.GetHandle();
            playable.GetHandle().weights[inputIndex] = weight;
        }

        public static double GetTime<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle()?.time ?? 0d;
        }

        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable
        {
            playable.GetHandle().time = value;
        }

        public static double GetSpeed<U>(this U playable) where U : struct, IPlayable
        {
            return playable.GetHandle()?.speed ?? 1d;
        }

        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable
        {
            playable.GetHandle().speed = value;
        }
    }
}
