// Stand-in for Unity's UnityEngine.UI.Text: a Graphic showing a string in a font; holds its values. No glyphs are
// rasterized here, so its mesh holds no quads.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        Font m_Font;
        int m_FontSize = 14;
        HorizontalWrapMode m_HorizontalOverflow;
        VerticalWrapMode m_VerticalOverflow;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? "";
                if (m_Text == v) return;
                m_Text = v;
                SetVerticesDirty();
            }
        }

        public Font font
        {
            get { return m_Font; }
            set
            {
                if (m_Font == value) return;
                m_Font = value;
                SetVerticesDirty();
            }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set
            {
                if (m_FontSize == value) return;
                m_FontSize = value;
                SetVerticesDirty();
            }
        }

        public HorizontalWrapMode horizontalOverflow
        {
            get { return m_HorizontalOverflow; }
            set
            {
                m_HorizontalOverflow = value;
                SetVerticesDirty();
            }
        }

        public VerticalWrapMode verticalOverflow
        {
            get { return m_VerticalOverflow; }
            set
            {
                m_VerticalOverflow = value;
                SetVerticesDirty();
            }
        }

        // The glyph quads of the text; with no rasterized font there are none.
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }
}
