// Stand-in for Unity's Collider2D: a 2D physics shape; it holds its settings and no physics runs.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        public Vector2 offset { get; set; }

        // The world point is taken into the collider's own space through its transform, so the
        // shape moves, turns and stretches with it. A disabled collider holds no point.
        public bool OverlapPoint(Vector2 point)
        {
            return isActiveAndEnabled && Contains((Vector2)transform.InverseTransformPoint(point) - offset);
        }

        // The shapes (box, circle, polygon) say whether they hold a point given about their centre;
        // a collider of no shape holds none.
        internal virtual bool Contains(Vector2 point)
        {
            return false;
        }
    }
}
