// Stand-in for Unity's Collections.LowLevel.Unsafe.UnsafeUtility: the address of a variable.

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class UnsafeUtility
    {
        public static void* AddressOf<T>(ref T output) where T : struct
        {
            return System.Runtime.CompilerServices.Unsafe.AsPointer(ref output);
        }
    }
}
