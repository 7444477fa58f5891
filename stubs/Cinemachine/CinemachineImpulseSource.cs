// Stand-in for Cinemachine's CinemachineImpulseSource: sends impulses of its definition to the cameras listening; there are none to shake.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineImpulseSource : MonoBehaviour
    {
        public CinemachineImpulseDefinition m_ImpulseDefinition = new CinemachineImpulseDefinition();

        public void GenerateImpulse()
        {
            GenerateImpulse(1f);
        }

        public void GenerateImpulse(float force)
        {
        }
    }
}
