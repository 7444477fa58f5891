/*
 * Serializes one value to a string by running the formatter into a fresh JsonWriter and returning
 * the writer's text.
 */
namespace Utf8Json
{
    public static class JsonFormatterExtensions
    {
        public static string ToJsonString<T>(this IJsonFormatter<T> formatter, T value, IJsonFormatterResolver formatterResolver)
        {
            var writer = new JsonWriter();
            formatter.Serialize(ref writer, value, formatterResolver);

            return writer.ToString();
        }
    }
}
