/*
 * JSON shape of one HAL entry: the implementation class name, read from key "class", and its raw
 * parameters.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace com.telbeno.common.hal
{
    public class HALInterfaceConfig
    {
        public HALInterfaceConfig()
        {
        }

        [JsonPropertyName("class")]
        public string clazz;

        public JsonObject parameters;
    }
}
