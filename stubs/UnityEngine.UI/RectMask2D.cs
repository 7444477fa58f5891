// Stand-in for Unity's UnityEngine.UI.RectMask2D: clips its children to its rectangle less the padding; holds its values and clips nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        // Left, bottom, right, top.
        public Vector4 padding { get; set; }
    }
}
