// Stand-in for TextMeshPro's TMPro.TMP_TextInfo: the layout of a text, its characters and the geometry of their quads.
namespace TMPro
{
    public class TMP_TextInfo
    {
        public int characterCount;
        public int spaceCount;
        public TMP_CharacterInfo[] characterInfo;
        public TMP_MeshInfo[] meshInfo;
    }
}
