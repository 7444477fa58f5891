// Stand-in for Unity's UnityEngine.ParticleSystem (rest): its shape module, a handle whose values go to the system it came from.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        SkinnedMeshRenderer shapeSkinnedMeshRenderer;

        public ShapeModule shape => new ShapeModule(this);

        public struct ShapeModule
        {
            readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public SkinnedMeshRenderer skinnedMeshRenderer
            {
                get { return system.shapeSkinnedMeshRenderer; }
                set { system.shapeSkinnedMeshRenderer = value; }
            }
        }
    }
}
