// Stand-in for Unity's UnityEngine.UI.Image: a Graphic showing a sprite; holds its values and draws nothing.
namespace UnityEngine.UI
{
    public partial class Image : MaskableGraphic
    {
        float m_FillAmount = 1f;
        bool m_PreserveAspect;

        // How much of the image shows, from 0 to 1.
        public float fillAmount
        {
            get { return m_FillAmount; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (m_FillAmount == v) return;
                m_FillAmount = v;
                SetVerticesDirty();
            }
        }

        public bool preserveAspect
        {
            get { return m_PreserveAspect; }
            set
            {
                if (m_PreserveAspect == value) return;
                m_PreserveAspect = value;
                SetVerticesDirty();
            }
        }
    }
}
