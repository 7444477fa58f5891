// Stand-in for Unity's UnityEngine.ParticleSystemForceField: holds its reach; pushes no particles.
namespace UnityEngine
{
    public class ParticleSystemForceField : Behaviour
    {
        public float endRange { get; set; } = 1f;
    }
}
