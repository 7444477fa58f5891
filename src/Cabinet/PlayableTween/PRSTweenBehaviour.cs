using System;
using UnityEngine;

namespace PlayableTween {
    /// <summary>
    /// A clip that tweens position, rotation (Euler angles) and scale. A channel whose parameter
    /// is off keeps the value the mixer hands in.
    /// </summary>
    [Serializable]
    public class PRSTweenBehaviour : PRSTweenBehaviourBase {
        public TransformPositionTweenParameter m_TransformPositionTweenParameter = new TransformPositionTweenParameter();
        public Vector3TweenParameter           m_RotationTweenParameter          = new Vector3TweenParameter();
        public Vector3TweenParameter           m_ScaleTweenParameter             = new Vector3TweenParameter { from = Vector3.one, to = Vector3.one };

        public override bool Position => m_TransformPositionTweenParameter.enabled;
        public override bool Rotation => m_RotationTweenParameter.enabled;
        public override bool Scale    => m_ScaleTweenParameter.enabled;

        public override Vector3 GetPosition(float t, Vector3 defaultValue) =>
            m_TransformPositionTweenParameter.Evaluate(t, defaultValue);

        public override Vector3 GetRotation(float t, Vector3 defaultValue) =>
            m_RotationTweenParameter.Evaluate(t, defaultValue);

        public override Vector3 GetScale(float t, Vector3 defaultValue) =>
            m_ScaleTweenParameter.Evaluate(t, defaultValue);
    }
}
