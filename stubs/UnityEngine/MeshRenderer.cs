// Stand-in for Unity's MeshRenderer: draws the mesh of the object's MeshFilter; here it holds its settings.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
