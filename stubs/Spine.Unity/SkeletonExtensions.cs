// Stand-in for Spine's Spine.Unity.SkeletonExtensions: the skeleton's tint as a Unity Color.
using UnityEngine;

namespace Spine.Unity
{
    public static class SkeletonExtensions
    {
        public static Color GetColor(this Skeleton skeleton)
        {
            return new Color(skeleton.R, skeleton.G, skeleton.B, skeleton.A);
        }

        public static void SetColor(this Skeleton skeleton, Color color)
        {
            skeleton.R = color.r;
            skeleton.G = color.g;
            skeleton.B = color.b;
            skeleton.A = color.a;
        }

        public static void SetColor(this SkeletonGraphic graphic, Color color)
        {
            graphic.color = color;
        }
    }
}
