// Stand-in for Unity's UnityEngine.UI.IMeshModifier, the members that name the graphics stand-ins (Mesh).
namespace UnityEngine.UI
{
    public partial interface IMeshModifier
    {
        void ModifyMesh(Mesh mesh);
    }
}
