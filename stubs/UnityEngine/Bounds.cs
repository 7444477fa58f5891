// Stand-in for Unity's Bounds: an axis-aligned box by its centre and size.
namespace UnityEngine
{
    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 center { get; set; }

        public Vector3 size { get; set; }

        /// <summary>
        /// Unlike Unity's, extents, min and max cannot be set here.
        /// </summary>
        public Vector3 extents => size / 2f;

        public Vector3 min => center - extents;

        public Vector3 max => center + extents;

        public bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }
    }
}
