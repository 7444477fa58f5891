// Stand-in for Unity's SpriteMask: a sprite that masks other sprites; here it holds its sprite.
namespace UnityEngine
{
    public class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
    }
}
