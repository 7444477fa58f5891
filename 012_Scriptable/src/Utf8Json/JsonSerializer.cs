using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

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
                NullValueHandling = excludeNull ? NullValueHandling.Ignore : NullValueHandling.Include,
                Converters = { new DynamicObjectConverter() }
            };
        }

        /// <summary>
        /// Values typed object come back as Utf8Json gives them: objects as Dictionary&lt;string, object&gt;,
        /// arrays as List&lt;object&gt;, every number as double, and strings, bools and null as they are.
        /// </summary>
        private sealed class DynamicObjectConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType) => objectType == typeof(object);

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
            {
                return ToPlain(JToken.ReadFrom(reader));
            }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }

            private static object ToPlain(JToken token)
            {
                switch (token.Type)
                {
                    case JTokenType.Object:
                        return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
                    case JTokenType.Array:
                        return token.Select(ToPlain).ToList();
                    case JTokenType.Integer:
                    case JTokenType.Float:
                        return token.Value<double>();
                    case JTokenType.Null:
                    case JTokenType.Undefined:
                        return null;
                    default:
                        return ((JValue)token).Value;
                }
            }
        }
    }
}
