// Stand-in for Unity's Collider2D: a 2D physics shape; it holds its settings and no physics runs.
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }

        // The shapes themselves (boxes, polygons) are not built here, so no point falls inside one.
        public virtual bool OverlapPoint(Vector2 point)
        {
            return false;
        }
    }
}
