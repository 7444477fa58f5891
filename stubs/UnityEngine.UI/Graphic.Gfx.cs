// Stand-in for Unity's UnityEngine.UI.Graphic, the members that name the graphics stand-ins (Material, Texture, Texture2D).
namespace UnityEngine.UI
{
    public abstract partial class Graphic
    {
        // A small white texture, drawn with the vertex colour when a graphic has no texture of its own.
        protected static Texture2D s_WhiteTexture = new Texture2D(1, 1);

        [SerializeField] protected Material m_Material;

        public virtual Material material
        {
            get { return m_Material; }
            set
            {
                if (m_Material == value) return;
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public virtual Texture mainTexture => s_WhiteTexture;
    }
}
