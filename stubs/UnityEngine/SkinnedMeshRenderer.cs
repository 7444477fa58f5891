// Stand-in for Unity's SkinnedMeshRenderer: draws a mesh bent by bones; here it holds its settings.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
    }
}
