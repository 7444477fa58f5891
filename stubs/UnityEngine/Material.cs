// Stand-in for Unity's Material: a shader and the values of its properties (held; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Dictionary<int, object> values = new Dictionary<int, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        // A copy of the material's shader and values.
        public Material(Material source)
        {
            shader = source.shader;
            values = new Dictionary<int, object>(source.values);
            name = source.name;
        }

        public Shader shader { get; set; }

        // White until set, as the sprite and unlit shaders start.
        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        /// <summary>
        /// True only once a value has been set on this material, unlike Unity, where it is true for
        /// any property the material's shader declares.
        /// </summary>
        public bool HasProperty(string name) => values.ContainsKey(Shader.PropertyToID(name));

        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;

        public void SetFloat(int nameID, float value) => values[nameID] = value;

        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        public float GetFloat(int nameID) => values.TryGetValue(nameID, out object v) && v is float f ? f : 0f;

        public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;

        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;

        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;

        public void SetColor(int nameID, Color value) => values[nameID] = value;

        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public Color GetColor(int nameID) => values.TryGetValue(nameID, out object v) && v is Color c ? c : Color.white;

        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;

        public void SetTexture(int nameID, Texture value) => values[nameID] = value;
    }
}
