// Stand-in for Cinemachine's CinemachineImpulseDefinition (rest): how an impulse rises, holds and decays.
namespace Cinemachine
{
    public partial class CinemachineImpulseDefinition
    {
        public CinemachineImpulseManager.EnvelopeDefinition m_TimeEnvelope = new CinemachineImpulseManager.EnvelopeDefinition();
    }
}
