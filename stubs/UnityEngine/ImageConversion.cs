// Stand-in for Unity's ImageConversion: images to and from PNG/JPG.
namespace UnityEngine
{
    public static class ImageConversion
    {
    }
}
