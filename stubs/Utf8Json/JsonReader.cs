// Stand-in for Utf8Json's Utf8Json.JsonReader: the JSON text a formatter reads from.
namespace Utf8Json
{
    public struct JsonReader
    {
    }
}
