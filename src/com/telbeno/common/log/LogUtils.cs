/*
 * Serializes log arguments straight onto a FileStream as JSON-like text. writeObjectToStream
 * chooses between arrays, lists, dictionaries and plain objects, and recurses through
 * writeJsonField for their members. Primitives go to writePrimitiveToStream, which formats numbers
 * and dates into the caller's scratch buffer through BufferUtils and then copies only the bytes it
 * used. The public field list of each reflected type is cached in publicFieldsMap. stringToStream
 * copies strings byte by byte from the pinned string and can also pad them to a fixed column
 * width.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;
using System.IO;

namespace com.telbeno.common.log
{
    public class LogUtils
    {
        public static readonly byte[] NULL = Encoding.ASCII.GetBytes("null");
        static readonly byte[] TRUE = Encoding.ASCII.GetBytes("true");
        static readonly byte[] FALSE = Encoding.ASCII.GetBytes("false");

        /// <summary>
        /// Public instance fields are looked up by reflection once per type and reused on later
        /// calls.
        /// </summary>
        public static  Dictionary<Type, FieldInfo[]> publicFieldsMap = new Dictionary<Type, FieldInfo[]>();
        public const byte OBJ_START = (byte)'{';
        public const byte OBJ_END = (byte)'}';
        public const byte ARRAY_START = (byte)'[';
        public const byte ARRAY_END = (byte)']';

        /// <summary>
        /// Dispatch follows this order: null, enum, array, list, dictionary, and finally any other
        /// object, whose public fields are written.
        /// </summary>
        public static void writeObjectToStream( byte[] buffer, FileStream stream, object obj)
        {

            if (obj == null)
            {
                stringToStream(stream, "NULL", int.MaxValue);
                return;
            }

            if (obj is Enum)
            {
                string enumObj = Enum.GetName(obj.GetType(), obj);
                // A value that matches no declared name, such as a combination of flags, falls
                // back to its number.
                if (enumObj == null)
                    enumObj = ((Enum)obj).ToString("D");
                stringToStream(stream, enumObj, int.MaxValue);
                return;
            }

            if (obj is Array)
                jsonArrayToStream(buffer, stream, obj);
            else if (obj is IList)
                jsonListToStream(buffer, stream, obj);
            else if (obj is IDictionary)
                jsonDictionaryToStream(buffer, stream, obj);
            else
                jsonObjectToStream(buffer, stream, obj);
        }

        /// <summary>
        /// Fields holding null are left out entirely, and the comma flag keeps separators only
        /// between the fields that are written. For example, fields a=1, b=null, c="x" produce
        /// {"a":1,"c":"x"}.
        /// </summary>
        public static void jsonObjectToStream(byte[] buffer, FileStream stream, object obj)
        {
            stream.WriteByte(OBJ_START);
            Type type = obj.GetType();
            FieldInfo[] fields;

            if (!LogUtils.publicFieldsMap.TryGetValue(type, out fields))
            {
                fields = obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
                LogUtils.publicFieldsMap.Add(type, fields);
            }

            bool comma = false;
            for (int i = 0; i < fields.Length; i++)
            {
                FieldInfo field = fields[i];
                object val = field.GetValue(obj);
                if (val != null)
                {
                    if (comma)
                        stream.WriteByte((byte)',');
                    comma = true;
                    LogUtils.writeJsonField(buffer, stream, field.Name, val);
                }
            }
            stream.WriteByte(OBJ_END);
        }

        public static TypeCode getTypeCode(object obj)
        {
            return Type.GetTypeCode(obj.GetType());
        }

        /// <summary>
        /// Null elements are written as null and commas go between elements. Elements are handled
        /// by type code, so an enum element prints as its number.
        /// </summary>
        static void jsonArrayToStream(byte[] buffer, FileStream stream, object obj)
        {
            Array list = (Array)obj;
            stream.WriteByte(ARRAY_START);
            for (int i = 0; i < list.Length; i++)
            {
                object val = list.GetValue(i);
                if (val == null)
                    stream.Write(NULL, 0, 4);
                else
                {
                    TypeCode typeCode = getTypeCode(val);

                    if (typeCode == TypeCode.Object)
                         writeObjectToStream(buffer, stream, val);
                    else
                        writePrimitiveToStream(typeCode, buffer, stream, val);
                }
                if (i < list.Length - 1)
                    stream.WriteByte((byte)',');
            }
            stream.WriteByte(ARRAY_END);
        }
        /// <summary>
        /// This matches the array path but indexes through IList.
        /// </summary>
        static void jsonListToStream(byte[] buffer, FileStream stream, object obj)
        {
            IList list = (IList)obj;
            stream.WriteByte(ARRAY_START);
            for (int i = 0; i < list.Count; i++)
            {
                object val = list[i];
                if (val == null)
                    stream.Write(NULL, 0, 4);
                else
                {
                    TypeCode typeCode = getTypeCode(val);

                    if (typeCode == TypeCode.Object)
                        writeObjectToStream(buffer, stream, val);
                    else
                        writePrimitiveToStream(typeCode, buffer, stream, val);
                }
                if (i < list.Count - 1)
                    stream.WriteByte((byte)',');
            }
            stream.WriteByte(ARRAY_END);
        }
        /// <summary>
        /// Entries whose value is null are skipped, like null fields in jsonObjectToStream. Keys
        /// are written through writeJsonField as primitives.
        /// </summary>
        static void jsonDictionaryToStream(byte[] buffer, FileStream stream, object obj)
        {
            IDictionary map = (IDictionary)obj;
            stream.WriteByte(OBJ_START);
            var e = map.GetEnumerator();
            bool comma = false;
            while (e.MoveNext())
            {
                object key = e.Key;
                object val = e.Value;
                if (val != null)
                {
                    if (comma)
                        stream.WriteByte((byte)',');
                    comma = true;
                    LogUtils.writeJsonField(buffer, stream, key, val);
                }
            }
            stream.WriteByte(OBJ_END);
        }

        /// <summary>
        /// The key is always quoted and written as a primitive, so a key whose type code is Object
        /// ends in the exception thrown by writePrimitiveToStream. String and DateTime values are
        /// wrapped in quotes, while numbers and booleans are written bare.
        /// </summary>
        public static void writeJsonField(byte[] buffer, FileStream stream, object key, object value)
        {
            stream.WriteByte((byte)'"');
            writePrimitiveToStream(getTypeCode(key), buffer, stream, key);
            stream.WriteByte((byte)'"');

            stream.WriteByte((byte)':');

            TypeCode typeCode = getTypeCode(value);

            if (typeCode == TypeCode.DateTime || typeCode == TypeCode.String)
                stream.WriteByte((byte)'"');

            if (typeCode == TypeCode.Object)
            {
                if (value is Type)
                {
                    stringToStream(stream, (value as Type).FullName, int.MaxValue);
                }
                else
                {
                    writeObjectToStream(buffer, stream, value);
                }
            }
            else
                writePrimitiveToStream(typeCode, buffer, stream, value);

            if (typeCode == TypeCode.DateTime || typeCode == TypeCode.String)
                stream.WriteByte((byte)'"');

        }

        /// <summary>
        /// Booleans and strings are written to the stream directly. Numbers and dates are formatted
        /// into buffer and then copied for the returned count. Type codes with no case here, such
        /// as Char, leave count at 0 and write nothing.
        /// </summary>
        public static void writePrimitiveToStream(TypeCode typecode, byte[] buffer, FileStream stream, object obj)
        {
            int count = 0;
            switch (typecode)
            {
                case TypeCode.Boolean:
                    bool value = (bool)(obj);
                    stream.Write(value ? TRUE : FALSE, 0, value ? 4 : 5);
                    break;
                case TypeCode.String:
                    string s = (string)(obj);
                    stringToStream(stream, s, int.MaxValue);
                    break;
                case TypeCode.Int16:
                    count = BufferUtils.numberToBuffer((short)(obj), buffer, 0);
                    break;
                case TypeCode.Int32:
                    count = BufferUtils.numberToBuffer((int)(obj), buffer, 0);
                    break;
                case TypeCode.Int64:
                    count = BufferUtils.numberToBuffer((long)(obj), buffer, 0);
                    break;
                case TypeCode.UInt16:
                    count = BufferUtils.numberToBuffer((ushort)(obj), buffer, 0);
                    break;
                case TypeCode.UInt32:
                    count = BufferUtils.numberToBuffer((uint)(obj), buffer, 0);
                    break;
                case TypeCode.UInt64:
                    count = BufferUtils.numberToBuffer((ulong)(obj), buffer, 0);
                    break;
                case TypeCode.SByte:
                case TypeCode.Byte:
                    count = BufferUtils.numberToBuffer(Convert.ToInt32(obj), buffer, 0);
                    break;
                case TypeCode.Double:
                case TypeCode.Decimal:
                    count = BufferUtils.doubleToBuffer(Convert.ToDouble(obj), buffer, 4, 0);
                    break;
                case TypeCode.Single:
                    count = BufferUtils.floatToBuffer((float)(obj), buffer, 2, 0);
                    break;
                case TypeCode.DateTime:
                    count = BufferUtils.datetimeToBuffer((DateTime)(obj), buffer);
                    break;
                case TypeCode.Object:
                    throw new Exception("objects should not be treated here");
            }
            if (count != 0)
            {
                stream.Write(buffer, 0, count);
            }
        }



        /// <summary>
        /// The string is pinned and its characters are read two bytes apart, writing the first byte
        /// of each. The walk stops at a zero byte or after length bytes. For ASCII text the UTF-8
        /// byte count equals the character count. When fixedSize is given, the output is cut or
        /// padded with spaces to that width. For example, "ERROR" at width 17 is followed by 12
        /// spaces.
        /// </summary>
        public static void stringToStream(FileStream stream, string stringvalue, int fixedSize = int.MaxValue)
        {
            if (stringvalue == null)
                stringvalue = "NULL";
            int length = Encoding.UTF8.GetByteCount(stringvalue);
            GCHandle pinnedValue = GCHandle.Alloc(stringvalue, GCHandleType.Pinned);
            IntPtr ptr = pinnedValue.AddrOfPinnedObject();
            length = length > fixedSize ? fixedSize : length;
            try
            {
                for (int i = 0; i < length; i++)
                {
                    byte val = Marshal.ReadByte(ptr);
                    if (val == 0)
                        break;
                    stream.WriteByte(val);
                    ptr = IntPtr.Add(ptr, 2);
                }
            }
            finally
            {
                pinnedValue.Free();
            }
            if (fixedSize != int.MaxValue)
                for (int i = 0; i < fixedSize - length; i++)
                {
                    stream.WriteByte((byte)' ');
                }
        }


    }
}
