using System;
using JetBrains.Annotations;
using UnityEngine;

namespace QuavoVia.Easing
{
    /// <summary>
    /// A signature for a method that will be ran when its corresponding ease style is chosen.
    /// </summary>
    /// <returns>A value unclamped</returns>
    public delegate float Ease(float current, float initialValue, float totalChange, float duration);

    /// <summary>
    /// The Easing Style type options to use with Tweens.
    /// </summary>
    [Serializable]
    public enum EaseStyle
    {
        /// <summary>
        /// Unity stores a serialized EaseStyle by its number, which follows declaration order, so
        /// new styles belong at the end; inserting one here shifts saved choices.
        /// </summary>
        Linear,
        LinearEaseIn,
        LinearEaseOut,
        LinearEaseInOut,

        BackEaseIn,
        BackEaseOut,
        BackEaseInOut,

        BounceEaseIn,
        BounceEaseOut,
        BounceEaseInOut,

        CircleEaseIn,
        CircleEaseOut,
        CircleEaseInOut,

        CubicEaseIn,
        CubicEaseOut,
        CubicEaseInOut,

        ElasticEaseIn,
        ElasticEaseOut,
        ElasticEaseInOut,

        ExpoEaseIn,
        ExpoEaseOut,
        ExpoEaseInOut,

        QuadEaseIn,
        QuadEaseOut,
        QuadEaseInOut,

        QuartEaseIn,
        QuartEaseOut,
        QuartEaseInOut,

        QuintEaseIn,
        QuintEaseOut,
        QuintEaseInOut,

        SineEaseIn,
        SineEaseOut,
        SineEaseInOut,

        StrongEaseIn,
        StrongEaseOut,
        StrongEaseInOut
    }
}

namespace BezierSolution
{
    /// <summary>
    /// None is the default for a LookAtMode field, and Once for TravelMode.
    /// </summary>
    public enum LookAtMode { None, Forward, SplineExtraData }
	public enum TravelMode { Once, Loop, PingPong }
}
