// Stand-in for Utf8Json's Utf8Json.JsonWriter: the buffer a formatter writes its JSON text into.
using System.Text;

namespace Utf8Json
{
    public struct JsonWriter
    {
        private StringBuilder buffer;

        /// <summary>
        /// The JSON text written so far; empty for a new writer.
        /// </summary>
        public override string ToString()
        {
            return buffer == null ? string.Empty : buffer.ToString();
        }
    }
}
