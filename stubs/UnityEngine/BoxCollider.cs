// Stand-in for Unity's BoxCollider: a 3D box shape; no physics runs.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
    }
}
