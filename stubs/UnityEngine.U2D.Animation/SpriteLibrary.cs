// Stand-in for Unity 2D Animation's SpriteLibrary: the sprite library asset an object's resolvers read.
namespace UnityEngine.U2D.Animation
{
    public class SpriteLibrary : Behaviour
    {
    }
}
