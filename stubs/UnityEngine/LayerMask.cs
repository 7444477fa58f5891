// Stand-in for Unity's LayerMask: a set of layers as bits, and the names of Unity's built-in layers.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] builtIn = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        // A project's own layers are named in its settings, which the player doesn't have: their names give -1.
        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(builtIn, layerName);
        }
    }
}
