// Stand-in for Cinemachine's CinemachineVirtualCamera: a virtual camera whose pipeline components sit on its object.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineVirtualCamera : MonoBehaviour, ICinemachineCamera
    {
        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            return GetComponent<T>();
        }

        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            return gameObject.AddComponent<T>();
        }
    }
}
