// Stand-in for Unity's UnityEngine.UI.RawImage, the members that name the graphics stand-ins (Texture).
namespace UnityEngine.UI
{
    public partial class RawImage
    {
        [SerializeField] Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set
            {
                if (m_Texture == value) return;
                m_Texture = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }
    }
}
