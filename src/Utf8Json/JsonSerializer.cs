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
                NullValueHandling = excludeNull ? NullValueHandling.Ignore : NullValueHandling.Include,
                Converters = { new PlainObjectConverter() }
            };
        }

        /// <summary>
        /// As Utf8Json reads a value typed object: an object is a Dictionary&lt;string, object&gt;,
        /// an array a List&lt;object&gt;, a number a double.
        /// </summary>
        private class PlainObjectConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType) => objectType == typeof(object);

            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
            {
                return Plain(Newtonsoft.Json.Linq.JToken.ReadFrom(reader));
            }

            private static object Plain(Newtonsoft.Json.Linq.JToken token)
            {
                switch (token)
                {
                    case Newtonsoft.Json.Linq.JObject o:
                        var map = new System.Collections.Generic.Dictionary<string, object>();
                        foreach (var p in o.Properties()) map[p.Name] = Plain(p.Value);
                        return map;
                    case Newtonsoft.Json.Linq.JArray a:
                        var list = new System.Collections.Generic.List<object>();
                        foreach (var item in a) list.Add(Plain(item));
                        return list;
                    case Newtonsoft.Json.Linq.JValue v when v.Type == Newtonsoft.Json.Linq.JTokenType.Integer || v.Type == Newtonsoft.Json.Linq.JTokenType.Float:
                        return Convert.ToDouble(v.Value, System.Globalization.CultureInfo.InvariantCulture);
                    case Newtonsoft.Json.Linq.JValue v:
                        return v.Value;
                    default:
                        return null;
                }
            }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
