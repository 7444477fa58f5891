// Stand-in for TextMeshPro's TMPro.TMP_SubMeshUI: the part of a UI text drawn with another font or sprite material; the layout here
// makes none, so its mesh stays empty.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_SubMeshUI : MaskableGraphic
    {
        Mesh m_mesh;

        public new Mesh mesh => m_mesh ?? (m_mesh = new Mesh());
    }
}
