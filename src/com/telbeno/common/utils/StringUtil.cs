/*
 * String helpers for fixed-width fields, loose comparison keys, NUL-terminated native text and
 * ASCII encoding into pooled byte buffers.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace com.telbeno.common.utils
{
    public static class StringUtil
    {
        private static Regex simpleFormRgx = new Regex (@"[^a-zA-Z0-9]");
        private static Regex onlyAlpha = new Regex (@"[^a-zA-Z0-9]");

        // PAD String to expected width. 
        // If text is larger. It's going to be truncated. 
        public static string padStringToSize(int size, string text)
        {
            // Truncates or right-pads with spaces to exactly size characters, e.g. size 5 turns
            // "abcdefg" into "abcde" and "ab" into "ab   ".
            if (text.Length > size)
            {
                text = text.Remove(size);
            }
            return text.PadRight(size);
        }

        public static string toSimpleForm(this string text)
        {
            text = text.ToLower();
            // Drops everything but ASCII letters and digits, e.g. "Foo-Bar 1" becomes "foobar1".
            text = simpleFormRgx.Replace(text, "");
            return text;
        }

        /**
         * Cleanup unused characters from string coming from native code 
         */
        public static string nativeStringCleanup(string data)
        {
            var result = "";
            if (data != null)
            {
                // Removes NUL characters anywhere in the text, not just at the end, then trims
                // whitespace; null gives an empty string.
                result = data.Replace("\0", string.Empty).Trim();
            }
            return result;
        }

        public static string nativeBytesToString(byte[] buffer, int offset, int maxLength)
        {
            // Decodes up to the first zero byte inside the window, or all maxLength bytes when
            // there is none.
            for (int i = offset, n = offset + maxLength; i < n; i += 1)
            {
                if (buffer[i] == 0)
                {
                    return System.Text.Encoding.ASCII.GetString(buffer, offset, (i - offset));
                }
            }
            return System.Text.Encoding.ASCII.GetString(buffer, offset, maxLength);
        }
        
        public static string onlyAlphanumeric(string source, params char[] allowed)
        {
            var builder = new StringBuilder();
            foreach (var c in source.ToCharArray())
            {
                // IsLetterOrDigit accepts any Unicode letter or digit, unlike the ASCII-only
                // pattern in toSimpleForm.
                if (char.IsLetterOrDigit(c) || (allowed != null && allowed.Contains(c)))
                {
                    builder.Append(c);
                }
            }

            return builder.ToString();
        }

        public unsafe static ByteArraySpan stringPoolJoinAsciiGetBytes(string[] strings, char splitChar, int expectedSize)
        {
            byte[] buffer = ByteArrayPool.getArray(expectedSize);
            var actualLength = 0;
            foreach (var str in strings)
            {
                // Each string is followed by splitChar, the last included, e.g. {"a", "bc"} with
                // ',' writes "a,bc," with length 5; GetBytes throws if the buffer runs out of
                // room.
                actualLength += Encoding.ASCII.GetBytes(str, 0, str.Length, buffer, actualLength);
                // Pinning the buffer gives the pointer the single-character GetBytes overload
                // needs.
                fixed (byte* ptrBuffer = buffer)
                {
                    actualLength += Encoding.ASCII.GetBytes(&splitChar, 1, (ptrBuffer + actualLength), (buffer.Length - actualLength));
                }
            }

            return new ByteArraySpan
            {
                array = buffer,
                actualLength = actualLength
            };
        }

        public static ByteArraySpan asSingleAsciiByteArraySpan(string s)
        {        
            var expectedSize = s.Length * 4 + 1;
            var buffer = ByteArrayPool.getArray(expectedSize);
            
            // ASCII writes one byte per character, so len equals s.Length and only that prefix of
            // the array is meaningful.
            var len = Encoding.ASCII.GetBytes(s, 0, s.Length, buffer, 0);
            return new ByteArraySpan
            {
                array = buffer,
                actualLength = len
            };
        }
    }
}
