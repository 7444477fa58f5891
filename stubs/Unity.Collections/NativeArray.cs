// Stand-in for Unity's Collections.NativeArray<T>: an array the caller disposes, held in managed memory.
using System;

namespace Unity.Collections
{
    public struct NativeArray<T> : IDisposable where T : struct
    {
        T[] items;

        public NativeArray(T[] array, Allocator allocator)
        {
            items = (T[])array.Clone();
        }

        public T[] ToArray()
        {
            return (T[])items.Clone();
        }

        public void Dispose()
        {
            items = null;
        }
    }
}
