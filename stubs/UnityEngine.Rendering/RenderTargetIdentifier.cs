// Stand-in for Unity's Rendering.RenderTargetIdentifier: names a render target, a built-in one, a temporary one by id, or a texture.
namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        public RenderTargetIdentifier(BuiltinRenderTextureType type)
        {
            builtin = type;
            nameID = 0;
            texture = null;
        }

        public RenderTargetIdentifier(int nameID)
        {
            builtin = BuiltinRenderTextureType.None;
            this.nameID = nameID;
            texture = null;
        }

        public RenderTargetIdentifier(Texture tex)
        {
            builtin = BuiltinRenderTextureType.None;
            nameID = 0;
            texture = tex;
        }

        internal BuiltinRenderTextureType builtin { get; }

        internal int nameID { get; }

        internal Texture texture { get; }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);

        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);

        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
    }
}
