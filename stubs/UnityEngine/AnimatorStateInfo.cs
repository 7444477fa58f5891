// Stand-in for Unity's UnityEngine.AnimatorStateInfo: which state an Animator layer is in.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int shortNameHash)
        {
            this.shortNameHash = shortNameHash;
            length = 0f;
            normalizedTime = 0f;
            loop = false;
        }

        public int shortNameHash { get; }

        // Seconds the state's clip lasts.
        public float length { get; }

        // Loops of the state's clip played (the whole part) and how far into the current one (the fraction).
        public float normalizedTime { get; }

        public bool loop { get; }

        public bool IsName(string name)
        {
            return shortNameHash != 0 && Animator.StringToHash(name) == shortNameHash;
        }
    }
}
