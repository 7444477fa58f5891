// Stand-in for Unity's Rendering.Volume: post-processing settings blended in by weight (applied to nothing here).
namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
    }
}
