// Stand-in for Unity's UnityEngine.Video.VideoPlayer (rest): the texture it would draw into and the renderer whose material it would set.
namespace UnityEngine.Video
{
    public partial class VideoPlayer
    {
        // Nothing is decoded, so there is no frame texture.
        public Texture texture { get; }

        public Renderer targetMaterialRenderer { get; set; }
    }
}
