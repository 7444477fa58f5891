// Stand-in for Unity's Renderer: a component that draws; here it holds its materials and settings and draws nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool instanced;
        MaterialPropertyBlock block;

        public bool enabled { get; set; } = true;

        public bool forceRenderingOff { get; set; }

        public int sortingOrder { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        public bool isVisible => enabled && !forceRenderingOff && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { shared = new[] { value }; instanced = false; }
        }

        // The renderer's own copy of its first material, made on first use, as Unity does.
        public Material material
        {
            get { return materials.Length > 0 ? shared[0] : null; }
            set { sharedMaterial = value; instanced = true; }
        }

        // The renderer's own copies of its materials, made on first use.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    for (int i = 0; i < shared.Length; i++)
                        if (shared[i] != null) shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
                    instanced = true;
                }
                return (Material[])shared.Clone();
            }
            set { shared = (Material[])value.Clone(); instanced = true; }
        }

        public bool HasPropertyBlock() => block != null && block.values.Count > 0;

        // Copies the renderer's values into the block given.
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            if (block == null) return;
            foreach (var entry in block.values) properties.values[entry.Key] = entry.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                block = null;
                return;
            }
            block = new MaterialPropertyBlock();
            foreach (var entry in properties.values) block.values[entry.Key] = entry.Value;
        }
    }
}
