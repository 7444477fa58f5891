/*
 * Thin wrappers over System.Text.Json, plus one over Newtonsoft.Json, that differ mainly in the
 * options they pass. COMMON_SERIALIZER_OPTIONS is one shared, mutable instance that includes
 * public fields, accepts trailing commas and rejects documents nested deeper than 20 levels.
 */
using System;
using System.IO;
using System.Text.Json;
using Newtonsoft.Json;
using UnityEngine.Profiling;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace com.telbeno.common.utils
{
    public class JsonUtils
    {
        public static JsonSerializerOptions COMMON_SERIALIZER_OPTIONS = new JsonSerializerOptions
        {
            IncludeFields = true,
            AllowTrailingCommas = true,
            MaxDepth = 20
        };

        public static T loadJson<T>(string path)
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(path), new JsonSerializerOptions
                {
                    IncludeFields = true,
                    MaxDepth = 20,
                    AllowTrailingCommas = true,
                    ReferenceHandler = System.Text.Json.Serialization.ReferenceHandler.IgnoreCycles
                }
            );
        }

        public static void saveJson(string path, object value)
        {
            // Default options write public properties only, not fields, with no cycle handling.
            File.WriteAllText(path, JsonSerializer.Serialize(value));
        }

        public static string toJson(object data)
        {
            // Chosen by overload resolution only when the argument's static type is object; for
            // any other type the generic toJson<T> is the closer match.
            return JsonSerializer.Serialize(data, new JsonSerializerOptions
            {
                ReferenceHandler = System.Text.Json.Serialization.ReferenceHandler.IgnoreCycles
            });
        }

        public static string toJsonNewton(object data)
        {
            return JsonConvert.SerializeObject(data, new JsonSerializerSettings {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            });
        }

        public static string toJson<T>(T obj)
        {
            CustomSampler.Create("Serialize " + obj.GetType().Name);
            // Serializes as the declared type T, so members only on a derived runtime type are
            // left out; toJson2 takes object and serializes the runtime type. A null obj throws on
            // GetType.
            return JsonSerializer.Serialize(obj, COMMON_SERIALIZER_OPTIONS);
        }
        public static string toJson2(object obj)
        {
            CustomSampler.Create("Serialize2 " + obj.GetType().Name);
            return JsonSerializer.Serialize(obj, COMMON_SERIALIZER_OPTIONS);
        }

        public static T fromJson2<T>(string data)
        {
            return (T)JsonSerializer.Deserialize(data, typeof(T), COMMON_SERIALIZER_OPTIONS);
        }

        public static T fromJson<T>(string data)
        {
            return JsonSerializer.Deserialize<T>(data, COMMON_SERIALIZER_OPTIONS);
        }

        public static object fromJson(Type type, string data)
        {
            // Unlike the other readers here, trailing commas are rejected.
            return JsonSerializer.Deserialize(data, type, new JsonSerializerOptions
                {
                    IncludeFields = true,
                    MaxDepth = 20
                }
            );
        }
    }
}
