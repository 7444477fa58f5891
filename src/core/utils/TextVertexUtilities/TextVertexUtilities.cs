using UnityEngine;


namespace core.utils.TextVertexUtilities
{
    /// <summary>
    /// One layer of a stacked text effect: the animation to run and how long to wait before it
    /// starts.
    /// </summary>
    [System.Serializable]
    public struct TextStackData
    {
        public BaseTextAnimation TextAnimation;
        public float TriggerDelay;
    }

    /// <summary>
    /// Data that the stacked effect shares
    /// </summary>
    public struct TextEffectData
    {
        /// <summary>
        /// How much time has elapsed since the animation has begun
        /// </summary>
        public float ElapsedTime;

        /// <summary>
        /// How much time of the total animation has elapsed
        /// </summary>
        public float Proportion;

        /// <summary>
        /// The pivot of the cloned text
        /// </summary>
        public Vector2 PivotPosition;

        public bool IsDone;
    }
}
