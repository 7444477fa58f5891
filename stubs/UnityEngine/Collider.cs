// Stand-in for Unity's Collider: a 3D physics shape; it holds its settings and no physics runs.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }
}
