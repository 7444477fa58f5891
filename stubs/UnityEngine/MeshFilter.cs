// Stand-in for Unity's MeshFilter: the mesh a MeshRenderer draws.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        Mesh shared;
        bool instanced;

        public Mesh sharedMesh
        {
            get { return shared; }
            set { shared = value; instanced = false; }
        }

        // The filter's own copy of its mesh, made on first use, as Unity does.
        public Mesh mesh
        {
            get
            {
                if (!instanced && shared != null)
                {
                    shared = shared.Copy();
                    instanced = true;
                }
                return shared;
            }
            set { shared = value; instanced = true; }
        }
    }
}
