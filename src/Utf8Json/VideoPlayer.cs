/*
 * Core contracts of the Utf8Json serializer. A resolver hands out one formatter per type, and
 * formatters write and read values through a ref JsonWriter and JsonReader. Overwrite formatters
 * can also deserialize into an existing value, and JsonToken names the tokens the reader reports.
 * The internal namespaces add delegate shapes that take extra arrays as arguments, plus
 * explicit-layout unions for viewing a double or float as its raw bits.
 */
namespace Utf8Json
{
    public enum CollectionDeserializeToBehaviour
    {
        Add,
        OverwriteReplace
    }
    
    public interface IJsonFormatterResolver
    {
        IJsonFormatter<T> GetFormatter<T>();
    }

    public interface IJsonFormatter<T> : IJsonFormatter
    {
        void Serialize(ref JsonWriter writer, T value, IJsonFormatterResolver formatterResolver);

        T Deserialize(ref JsonReader reader, IJsonFormatterResolver formatterResolver);
    }
    
    public interface IObjectPropertyNameFormatter<T>
    {
        void SerializeToPropertyName(ref JsonWriter writer, T value, IJsonFormatterResolver formatterResolver);

        T DeserializeFromPropertyName(ref JsonReader reader, IJsonFormatterResolver formatterResolver);
    }

    public interface IOverwriteJsonFormatter<T> : IJsonFormatter<T>
    {
        void DeserializeTo(ref T value, ref JsonReader reader, IJsonFormatterResolver formatterResolver);
    }
    
    public delegate T JsonDeserializeFunc<T>(ref JsonReader reader, IJsonFormatterResolver resolver);

    public delegate void JsonSerializeAction<T>(ref JsonWriter writer, T value, IJsonFormatterResolver resolver);
    
    /// <summary>
    /// The byte base type keeps each token value to a single byte.
    /// </summary>
    public enum JsonToken : byte
    {
        None,
        BeginObject,
        EndObject,
        BeginArray,
        EndArray,
        Number,
        String,
        True,
        False,
        Null,
        ValueSeparator,
        NameSeparator
    }
}

namespace Utf8Json.Resolvers.Internal
{
    
    internal delegate void
        AnonymousJsonSerializeAction<T>(byte[][] stringByteKeysField, object[] customFormatters, ref JsonWriter writer, T value,
            IJsonFormatterResolver resolver);

    internal delegate T AnonymousJsonDeserializeFunc<T>(object[] customFormatters, ref JsonReader reader,
        IJsonFormatterResolver resolver);
}

namespace Utf8Json.Internal.DoubleConversion
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Both fields start at offset 0, so writing d and reading u64 yields the IEEE 754 bit pattern
    /// with no numeric conversion; the struct is 8 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    internal struct UnionDoubleULong
    {
        [FieldOffset(0)]
        public double d;
        [FieldOffset(0)]
        public UInt64 u64;
    }

    /// <summary>
    /// Same overlay for single precision: writing f and reading u32 gives the 4-byte bit pattern.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    internal struct UnionFloatUInt
    {
        [FieldOffset(0)]
        public float f;
        [FieldOffset(0)]
        public UInt32 u32;
    }
}
