// Stand-in for Unity's Graphics: copies between textures on the GPU; nothing is drawn, so the target keeps what it holds.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
        }
    }
}
