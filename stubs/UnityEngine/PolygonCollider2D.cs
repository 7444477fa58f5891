// Stand-in for Unity's PolygonCollider2D: a 2D polygon shape of one path; no physics runs.
namespace UnityEngine
{
    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = new Vector2[0];

        // Even-odd rule: a ray from the point crosses the path's edges an odd number of times.
        internal override bool Contains(Vector2 point)
        {
            bool inside = false;
            for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
            {
                Vector2 a = points[i], b = points[j];
                if ((a.y > point.y) != (b.y > point.y) && point.x < (b.x - a.x) * (point.y - a.y) / (b.y - a.y) + a.x)
                    inside = !inside;
            }
            return inside;
        }
    }
}
