// Stand-in for Unity's UnityEngine.UI.VerticalLayoutGroup: lines its children up from top to bottom.
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        // The height the children need, as CalculateLayoutInputVertical found it: theirs added up, with the spacing between them.
        public float preferredHeight { get; private set; }

        public void CalculateLayoutInputVertical()
        {
            float height = 0f;
            var children = rectChildren;
            foreach (RectTransform child in children) height += child.rect.height;
            if (children.Count > 1) height += spacing * (children.Count - 1);
            preferredHeight = height;
        }
    }
}
