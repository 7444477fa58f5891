// Stand-in for Cinemachine's CinemachineComponentBase: a part of a virtual camera's pipeline (aim, body, noise).
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineComponentBase : MonoBehaviour
    {
    }
}
