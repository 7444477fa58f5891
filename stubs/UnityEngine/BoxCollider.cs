// Stand-in for Unity's BoxCollider: a 3D box shape; it holds its size and no physics runs.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;
    }
}
