// Stand-in for TextMeshPro's TMPro.TMP_MeshInfo: the geometry of a text's quads for one material, and the mesh it goes to.
using UnityEngine;

namespace TMPro
{
    public struct TMP_MeshInfo
    {
        public Mesh mesh;
        public Vector3[] vertices;
        public Vector2[] uvs0;
        public Vector2[] uvs2;
        public Color32[] colors32;
        public Vector3[] normals;
        public Vector4[] tangents;
        public int[] triangles;
    }
}
