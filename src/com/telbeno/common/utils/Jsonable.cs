/*
 * Base class that serializes subclasses with their public fields included; the static asJson<T>
 * uses the declared type T, while the instance asJson uses the runtime type.
 */
using System.Text.Json;
using UnityEngine.Profiling;

namespace com.telbeno.common.utils
{
    public abstract class Jsonable
    {
        protected static JsonSerializerOptions serializerOptions = new JsonSerializerOptions { IncludeFields = true };
        public static string asJson<T>(T obj)
        {
            CustomSampler.Create("Serialize " + obj.GetType().Name);
            return JsonSerializer.Serialize(obj, serializerOptions);
        }

        /// <summary>This object's JSON, with the fields of its own class.</summary>
        public string asJson()
        {
            return JsonSerializer.Serialize(this, GetType(), serializerOptions);
        }
    }
}
