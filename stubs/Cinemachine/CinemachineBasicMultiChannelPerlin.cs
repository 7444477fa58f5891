// Stand-in for Cinemachine's CinemachineBasicMultiChannelPerlin: a virtual camera's noise: profile, amplitude and frequency (moves nothing).
namespace Cinemachine
{
    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public NoiseSettings m_NoiseProfile;

        public float m_AmplitudeGain = 1f;

        public float m_FrequencyGain = 1f;
    }
}
