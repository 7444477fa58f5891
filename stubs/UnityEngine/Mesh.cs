// Stand-in for Unity's Mesh: vertices, their data and triangles, held in memory and drawn nowhere.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] vertexArray = new Vector3[0];
        Vector2[] uv0 = new Vector2[0], uv1 = new Vector2[0];
        Vector3[] normalArray = new Vector3[0];
        Vector4[] tangentArray = new Vector4[0];
        Color32[] colorArray = new Color32[0];
        int[] triangleArray = new int[0];

        // Arrays given and taken are copies, as Unity's are.
        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set { vertexArray = (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uv0.Clone(); }
            set { uv0 = (Vector2[])value.Clone(); }
        }

        public Vector2[] uv2
        {
            get { return (Vector2[])uv1.Clone(); }
            set { uv1 = (Vector2[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])normalArray.Clone(); }
            set { normalArray = (Vector3[])value.Clone(); }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])tangentArray.Clone(); }
            set { tangentArray = (Vector4[])value.Clone(); }
        }

        public Color32[] colors32
        {
            get { return (Color32[])colorArray.Clone(); }
            set { colorArray = (Color32[])value.Clone(); }
        }

        public int[] triangles
        {
            get { return (int[])triangleArray.Clone(); }
            set { triangleArray = (int[])value.Clone(); }
        }

        public void Clear()
        {
            vertexArray = new Vector3[0];
            uv0 = new Vector2[0];
            uv1 = new Vector2[0];
            normalArray = new Vector3[0];
            tangentArray = new Vector4[0];
            colorArray = new Color32[0];
            triangleArray = new int[0];
        }

        public void GetVertices(List<Vector3> result) => Fill(result, vertexArray);

        public void GetColors(List<Color32> result) => Fill(result, colorArray);

        // Channel 0 is the first UV set, 1 the second.
        public void GetUVs(int channel, List<Vector2> result) => Fill(result, channel == 0 ? uv0 : channel == 1 ? uv1 : new Vector2[0]);

        public void GetNormals(List<Vector3> result) => Fill(result, normalArray);

        public void GetTangents(List<Vector4> result) => Fill(result, tangentArray);

        // The mesh has one submesh, of all its triangles.
        public void GetIndices(List<int> result, int submesh) => Fill(result, submesh == 0 ? triangleArray : new int[0]);

        public void SetVertices(List<Vector3> inVertices) => vertexArray = inVertices.ToArray();

        public void SetColors(List<Color32> inColors) => colorArray = inColors.ToArray();

        public void SetColors(Color32[] inColors) => colorArray = (Color32[])inColors.Clone();

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Only channels 0 and 1 are kept and any other channel is dropped, whereas Unity's
            // meshes have more UV channels to set.
            if (channel == 0) uv0 = uvs.ToArray();
            else if (channel == 1) uv1 = uvs.ToArray();
        }

        public void SetNormals(List<Vector3> inNormals) => normalArray = inNormals.ToArray();

        public void SetTangents(List<Vector4> inTangents) => tangentArray = inTangents.ToArray();

        /// <summary>
        /// The submesh argument is ignored and the indices are not checked against the vertex
        /// count; Unity sets only the submesh named and logs an error for indices that point past
        /// the vertices.
        /// </summary>
        public void SetTriangles(List<int> inTriangles, int submesh) => triangleArray = inTriangles.ToArray();

        static void Fill<T>(List<T> result, T[] items)
        {
            result.Clear();
            result.AddRange(items);
        }

        internal Mesh Copy()
        {
            var copy = (Mesh)MemberwiseClone();
            copy.Register();
            return copy;
        }
    }
}
