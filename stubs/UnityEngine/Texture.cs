// Stand-in for Unity's Texture: an image's size and sampling settings; nothing is uploaded to a GPU.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }
}
