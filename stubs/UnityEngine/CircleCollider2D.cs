// Stand-in for Unity's CircleCollider2D: a 2D circle shape; no physics runs.
namespace UnityEngine
{
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override bool Contains(Vector2 point)
        {
            return point.magnitude <= radius;
        }
    }
}
