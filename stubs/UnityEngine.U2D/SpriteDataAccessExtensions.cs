// Stand-in for Unity's U2D.SpriteDataAccessExtensions: a sprite's vertex data by attribute.
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine.U2D
{
    public static class SpriteDataAccessExtensions
    {
        // The data last set for the attribute; positions default to the sprite's quad corners.
        public static NativeArray<T> GetVertexAttribute<T>(this Sprite sprite, VertexAttribute channel) where T : struct
        {
            if (sprite.vertexData.TryGetValue(channel, out object data)) return new NativeArray<T>((T[])data, Allocator.Temp);
            if (channel == VertexAttribute.Position && typeof(T) == typeof(Vector3))
            {
                Bounds b = sprite.bounds;
                var corners = new[] { new Vector3(b.min.x, b.min.y, 0f), new Vector3(b.max.x, b.min.y, 0f), new Vector3(b.min.x, b.max.y, 0f), new Vector3(b.max.x, b.max.y, 0f) };
                return new NativeArray<T>((T[])(object)corners, Allocator.Temp);
            }
            return new NativeArray<T>(new T[4], Allocator.Temp);
        }

        public static void SetVertexAttribute<T>(this Sprite sprite, VertexAttribute channel, NativeArray<T> src) where T : struct
        {
            sprite.vertexData[channel] = src.ToArray();
        }
    }
}
