// Stand-in for Unity's UnityEngine.UI.IMeshModifier: a component that changes the mesh of the Graphic on its object as it is built.
namespace UnityEngine.UI
{
    public partial interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }
}
