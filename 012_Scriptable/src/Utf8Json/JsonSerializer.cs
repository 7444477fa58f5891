using System;
using Newtonsoft.Json;

namespace Utf8Json
{
    /// <summary>
    /// Stand-in for Utf8Json's serializer entry points, which are not vendored here. A resolver's
    /// formatter is used where it has one for T; otherwise Newtonsoft.Json does the work, over
    /// public fields and properties as Utf8Json does, leaving nulls out where the resolver says so.
    /// </summary>
    public static class JsonSerializer
    {
        public static T Deserialize<T>(string json)
        {
            return Deserialize<T>(json, Resolvers.StandardResolver.Default);
        }

        public static T Deserialize<T>(string json, IJsonFormatterResolver resolver)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings(resolver));
        }

        public static string ToJsonString<T>(T value, IJsonFormatterResolver resolver)
        {
            IJsonFormatter<T> formatter = resolver?.GetFormatter<T>();
            if (formatter != null)
            {
                return formatter.ToJsonString(value, resolver);
            }
            return JsonConvert.SerializeObject(value, Settings(resolver));
        }

        private static JsonSerializerSettings Settings(IJsonFormatterResolver resolver)
        {
            bool excludeNull = resolver is Resolvers.StandardResolver standard && standard.ExcludesNull;
            return new JsonSerializerSettings
            {
                NullValueHandling = excludeNull ? NullValueHandling.Ignore : NullValueHandling.Include
            };
        }
    }
}
