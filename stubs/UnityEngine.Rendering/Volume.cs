// Stand-in for Unity's Rendering.Volume: post-processing settings blended in by weight (applied to nothing here).
namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        // 0..1: how much of the volume's effect shows.
        public float weight { get; set; } = 1f;
    }
}
