// Stand-in for Unity's UnityEngine.Rect: a 2D rectangle by position and size.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y)
        {
        }

        public Vector2 position
        {
            get { return new Vector2(x, y); }
            set { x = value.x; y = value.y; }
        }

        public Vector2 size
        {
            get { return new Vector2(width, height); }
            set { width = value.x; height = value.y; }
        }

        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);

        /// <summary>
        /// This stub accepts a negative width or height, unlike Unity, whose Contains(Vector2)
        /// checks from x to x + width and allows inverse rectangles only through the allowInverse
        /// overload.
        /// </summary>
        public bool Contains(Vector2 point)
        {
            return point.x >= Math.Min(x, x + width) && point.x < Math.Max(x, x + width)
                && point.y >= Math.Min(y, y + height) && point.y < Math.Max(y, y + height);
        }

        public static bool operator ==(Rect a, Rect b) => a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
        public static bool operator !=(Rect a, Rect b) => !(a == b);

        public bool Equals(Rect other) => this == other;

        public override bool Equals(object other) => other is Rect r && this == r;

        public override int GetHashCode() => x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1);

        public override string ToString() => string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
    }
}
