// Stand-in for Unity's UnityEngine.Canvas, the members that name the graphics stand-ins (Camera).
namespace UnityEngine
{
    public sealed partial class Canvas
    {
        public Camera worldCamera { get; set; }
    }
}
