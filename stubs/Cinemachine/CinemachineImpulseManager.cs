// Stand-in for Cinemachine's CinemachineImpulseManager: here only its envelope, the shape of an impulse over time.
using System;
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineImpulseManager
    {
        [Serializable]
        public struct EnvelopeDefinition
        {
            public AnimationCurve m_AttackShape;
            public AnimationCurve m_DecayShape;
            public float m_AttackTime;
            public float m_SustainTime;
            public float m_DecayTime;
        }
    }
}
