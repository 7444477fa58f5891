// Stand-in for Unity's UnityEngine.UI.HorizontalOrVerticalLayoutGroup: a layout group that lines its children up with spacing between them.
namespace UnityEngine.UI
{
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
            set { m_Spacing = value; }
        }
    }
}
