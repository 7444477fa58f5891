using UnityEngine;

namespace TMModifier
{
    public static class Vector2Extensions
    {
        /// <summary>The vector in the XY plane, with z 0.</summary>
        public static Vector3 ToVector3(this Vector2 value)
        {
            return new Vector3(value.x, value.y, 0f);
        }
    }
}
