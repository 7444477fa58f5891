// Stand-in for Unity 2D Animation's SpriteLibrary: the sprite library asset the object's sprite resolvers read.
namespace UnityEngine.U2D.Animation
{
    public class SpriteLibrary : Behaviour
    {
        public SpriteLibraryAsset spriteLibraryAsset { get; set; }
    }
}
