// Stand-in for Cinemachine's CinemachineBrain: the camera's link to the live virtual camera, here the first active one.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineBrain : MonoBehaviour
    {
        public ICinemachineCamera ActiveVirtualCamera => FindObjectOfType<CinemachineVirtualCamera>();
    }
}
