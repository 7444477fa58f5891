/*
 * Reinterprets an enum value's storage as a uint by reading through its address.
 */
using System;
using Unity.Collections.LowLevel.Unsafe;

public static unsafe class UnsafeUtils
{
    public static uint NumericType<TEnum>(TEnum t) where TEnum : struct, Enum
    {
        return *(uint*)UnsafeUtility.AddressOf(ref t);
    }
}
