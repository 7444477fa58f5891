// Stand-in for Unity's Collections.NativeArray<T>: an array of plain values that is disposed of by hand (held in a managed array here).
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

        public NativeArray(NativeArray<T> array, Allocator allocator)
        {
            items = array.ToArray();
        }

        public int Length => items == null ? 0 : items.Length;

        public bool IsCreated => items != null;

        public T this[int index]
        {
            get { return Items[index]; }
            set { Items[index] = value; }
        }

        T[] Items => items ?? throw new ObjectDisposedException("The NativeArray has been deallocated.");

        public T[] ToArray()
        {
            return (T[])Items.Clone();
        }

        public void Dispose()
        {
            if (items == null) throw new ObjectDisposedException("The NativeArray has been deallocated.");
            items = null;
        }
    }
}
