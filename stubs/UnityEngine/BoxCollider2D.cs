// Stand-in for Unity's BoxCollider2D: a 2D box shape; no physics runs.
namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override bool Contains(Vector2 point)
        {
            return Mathf.Abs(point.x) <= size.x / 2f && Mathf.Abs(point.y) <= size.y / 2f;
        }
    }
}
