// Stand-in for Unity's UnityEngine.UI.RawImage: a Graphic showing a texture; holds it and draws nothing.
namespace UnityEngine.UI
{
    public partial class RawImage : MaskableGraphic
    {
    }
}
