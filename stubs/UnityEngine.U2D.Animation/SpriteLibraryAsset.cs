// Stand-in for Unity 2D Animation's SpriteLibraryAsset: sprites by category and label.
namespace UnityEngine.U2D.Animation
{
    public class SpriteLibraryAsset : ScriptableObject
    {
    }
}
