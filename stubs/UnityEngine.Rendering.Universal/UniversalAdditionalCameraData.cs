// Stand-in for Unity URP's UniversalAdditionalCameraData: the pipeline's settings of one camera.
namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : MonoBehaviour
    {
    }
}
