// Stand-in for Unity's UnityEngine.UI.VertexHelper: the vertices and triangles of a UI mesh while it is built.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public partial class VertexHelper
    {
        readonly List<UIVertex> vertices = new List<UIVertex>();
        readonly List<int> indices = new List<int>();

        public int currentVertCount => vertices.Count;

        public void Clear()
        {
            vertices.Clear();
            indices.Clear();
        }

        public void AddVert(UIVertex v)
        {
            vertices.Add(v);
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0, Vector2 uv1, Vector3 normal, Vector4 tangent)
        {
            vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0, uv1 = uv1, normal = normal, tangent = tangent });
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex = vertices[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            vertices[i] = vertex;
        }
    }
}
