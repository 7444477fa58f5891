// Stand-in for Unity's MaterialPropertyBlock: property values set on one renderer over its materials'.
using System.Collections.Generic;

namespace UnityEngine
{
    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void Clear() => values.Clear();

        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;

        public void SetFloat(int nameID, float value) => values[nameID] = value;

        public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;

        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;

        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;

        public void SetColor(int nameID, Color value) => values[nameID] = value;

        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;

        public void SetTexture(int nameID, Texture value) => values[nameID] = value;
    }
}
