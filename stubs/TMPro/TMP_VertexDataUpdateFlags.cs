// Stand-in for TextMeshPro's TMPro.TMP_VertexDataUpdateFlags: which parts of a text's geometry UpdateVertexData hands to the mesh.
using System;

namespace TMPro
{
    [Flags]
    public enum TMP_VertexDataUpdateFlags
    {
        None = 0,
        Vertices = 1,
        Uv0 = 2,
        Uv2 = 4,
        Colors32 = 16,
        All = 255
    }
}
