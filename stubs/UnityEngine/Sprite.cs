// Stand-in for Unity's Sprite: a rectangle of a texture, its pivot and its size in world units.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Sprite : Object
    {
        internal readonly Dictionary<VertexAttribute, object> vertexData = new Dictionary<VertexAttribute, object>();

        Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Rect textureRect => rect;

        // In pixels from the rectangle's lower left corner.
        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; }

        // The quad in local units, centred where the pivot puts it.
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 centre = (rect.size / 2f - pivot) / pixelsPerUnit;
                return new Bounds(centre, size);
            }
        }

        // pivot is relative to the rectangle (0..1).
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };
        }
    }
}
