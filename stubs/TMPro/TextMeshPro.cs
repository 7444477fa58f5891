// Stand-in for TextMeshPro's TMPro.TextMeshPro: a text in the scene, drawn by the object's MeshRenderer, in a sorting order.
using UnityEngine;

namespace TMPro
{
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }

        public Renderer renderer => GetComponent<Renderer>();
    }
}
