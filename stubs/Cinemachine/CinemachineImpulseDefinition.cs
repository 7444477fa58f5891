// Stand-in for Cinemachine's CinemachineImpulseDefinition: the strength, speed and signal of an impulse.
using System;

namespace Cinemachine
{
    [Serializable]
    public partial class CinemachineImpulseDefinition
    {
        public float m_AmplitudeGain = 1f;

        public float m_FrequencyGain = 1f;

        public SignalSourceAsset m_RawSignal;
    }
}
