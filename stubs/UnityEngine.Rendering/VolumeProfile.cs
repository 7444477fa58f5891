// Stand-in for Unity's Rendering.VolumeProfile: a volume's post-processing settings.
namespace UnityEngine.Rendering
{
    public class VolumeProfile : ScriptableObject
    {
    }
}
