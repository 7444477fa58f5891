// Stand-in for Unity's UnityEngine.UI.Image, the members that name the graphics stand-ins (Sprite).
namespace UnityEngine.UI
{
    public partial class Image
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value) return;
                m_Sprite = value;
                SetVerticesDirty();
                SetMaterialDirty();
            }
        }
    }
}
