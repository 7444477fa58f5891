// Stand-in for Unity's UnityEngine.UI.VertexHelper, the members that name the graphics stand-ins (Mesh).
using System.Linq;

namespace UnityEngine.UI
{
    public partial class VertexHelper
    {
        // Writes the vertices and triangles into the mesh, replacing what it held.
        public void FillMesh(Mesh mesh)
        {
            mesh.Clear();
            mesh.vertices = vertices.Select(v => v.position).ToArray();
            mesh.colors32 = vertices.Select(v => v.color).ToArray();
            mesh.uv = vertices.Select(v => v.uv0).ToArray();
            mesh.uv2 = vertices.Select(v => v.uv1).ToArray();
            mesh.normals = vertices.Select(v => v.normal).ToArray();
            mesh.tangents = vertices.Select(v => v.tangent).ToArray();
            mesh.triangles = indices.ToArray();
        }
    }
}
