using System;
using System.Collections.Generic;

namespace TMModifier
{
    public static class StringExtensions
    {
        /// <summary>
        /// The first maxLength characters, or the whole string when it is that short.
        /// </summary>
        public static string Truncate(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value) || value.Length <= maxLength)
            {
                return value;
            }
            return value.Substring(0, maxLength);
        }

        /// <summary>
        /// Start index of every occurrence of value in source, overlapping ones included.
        /// </summary>
        public static List<int> AllIndexesOf(this string source, string value)
        {
            List<int> indexes = new List<int>();
            if (string.IsNullOrEmpty(value))
            {
                return indexes;
            }
            for (int index = source.IndexOf(value, StringComparison.Ordinal); index >= 0;
                 index = source.IndexOf(value, index + 1, StringComparison.Ordinal))
            {
                indexes.Add(index);
            }
            return indexes;
        }
    }
}
