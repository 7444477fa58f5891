// Stand-in for Unity's UnityEngine.Canvas: the root of a UI tree; holds its sorting values and draws nothing.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed partial class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }

        public string sortingLayerName { get; set; } = "Default";
    }
}
