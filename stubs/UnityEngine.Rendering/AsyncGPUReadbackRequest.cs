// Stand-in for Unity's Rendering.AsyncGPUReadbackRequest: one read-back of a texture's pixels and its outcome.
using Unity.Collections;

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        readonly byte[][] layers;

        internal AsyncGPUReadbackRequest(byte[][] layers, int width, int height)
        {
            this.layers = layers;
            this.width = width;
            this.height = height;
            hasError = layers == null;
        }

        public bool hasError { get; }

        public int width { get; }

        public int height { get; }

        public int layerCount => layers?.Length ?? 0;

        // The pixels of one layer, as values of T.
        public NativeArray<T> GetData<T>(int layer = 0) where T : struct
        {
            byte[] bytes = layers[layer];
            int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));
            var items = new T[bytes.Length / size];
            System.Buffer.BlockCopy(bytes, 0, items, 0, items.Length * size);
            return new NativeArray<T>(items, Allocator.Temp);
        }
    }
}
