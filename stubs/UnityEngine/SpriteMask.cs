// Stand-in for Unity's SpriteMask: a sprite that masks other sprites; here it holds its settings.
namespace UnityEngine
{
    public class SpriteMask : Renderer
    {
    }
}
