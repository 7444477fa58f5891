// Stand-in for Unity's UnityEngine.CanvasRenderer, the members that name the graphics stand-ins (Mesh).
namespace UnityEngine
{
    public sealed partial class CanvasRenderer
    {
        internal Mesh mesh;

        public void SetMesh(Mesh mesh)
        {
            this.mesh = mesh;
        }
    }
}
