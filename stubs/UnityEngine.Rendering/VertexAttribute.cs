// Stand-in for Unity's Rendering.VertexAttribute: the kinds of data a mesh vertex carries.
namespace UnityEngine.Rendering
{
    public enum VertexAttribute
    {
        Position = 0,
        Normal = 1,
        Tangent = 2,
        Color = 3,
        TexCoord0 = 4
    }
}
