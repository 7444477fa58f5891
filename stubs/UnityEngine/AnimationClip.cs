// Stand-in for Unity's UnityEngine.AnimationClip: an animation asset, its length and events.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }

        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }
}
