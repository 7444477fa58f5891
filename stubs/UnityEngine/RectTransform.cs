// Stand-in for Unity's UnityEngine.RectTransform: the Transform of a UI object, a rectangle placed by anchors, pivot, position and size within its parent's rectangle.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100f, 100f);

        RectTransform()
        {
        }

        // The parent's rectangle, or an empty one at the origin when the parent is no RectTransform.
        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        // The point, in the parent's space, that the anchored position is measured from.
        Vector2 AnchorReference
        {
            get
            {
                Rect p = ParentRect;
                Vector2 min = p.position + Vector2.Scale(m_AnchorMin, p.size);
                Vector2 max = p.position + Vector2.Scale(m_AnchorMax, p.size);
                return new Vector2(Mathf.Lerp(min.x, max.x, m_Pivot.x), Mathf.Lerp(min.y, max.y, m_Pivot.y));
            }
        }

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set { Keeping(() => m_AnchorMin = value); }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set { Keeping(() => m_AnchorMax = value); }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set { Keeping(() => m_Pivot = value); }
        }

        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorReference; }
            set
            {
                Vector2 p = AnchorReference + value;
                localPosition = new Vector3(p.x, p.y, localPosition.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get
            {
                Vector2 p = anchoredPosition;
                return new Vector3(p.x, p.y, localPosition.z);
            }
            set
            {
                anchoredPosition = value;
                localPosition = new Vector3(localPosition.x, localPosition.y, value.z);
            }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set
            {
                if (m_SizeDelta == value) return;
                m_SizeDelta = value;
                DimensionsChanged();
            }
        }

        // The rectangle in local space: its size from the anchors' span of the parent plus sizeDelta, placed around the pivot.
        public Rect rect
        {
            get
            {
                Vector2 size = Vector2.Scale(m_AnchorMax - m_AnchorMin, ParentRect.size) + m_SizeDelta;
                return new Rect(-Vector2.Scale(m_Pivot, size), size);
            }
        }

        // The lower left corner relative to the lower left anchor.
        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set
            {
                Vector2 delta = value - offsetMin;
                Vector2 position = anchoredPosition;
                sizeDelta = m_SizeDelta - delta;
                anchoredPosition = position + Vector2.Scale(delta, Vector2.one - m_Pivot);
            }
        }

        // The upper right corner relative to the upper right anchor.
        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                Vector2 delta = value - offsetMax;
                Vector2 position = anchoredPosition;
                sizeDelta = m_SizeDelta + delta;
                anchoredPosition = position + Vector2.Scale(delta, m_Pivot);
            }
        }

        // Sets the size along one axis; the anchors stay, so sizeDelta takes up the difference.
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 span = Vector2.Scale(m_AnchorMax - m_AnchorMin, ParentRect.size);
            Vector2 delta = m_SizeDelta;
            if (axis == Axis.Horizontal) delta.x = size - span.x;
            else delta.y = size - span.y;
            sizeDelta = delta;
        }

        // Anchors and pivot move the reference point: the anchored position is kept, as Unity keeps it.
        void Keeping(System.Action change)
        {
            Vector2 position = anchoredPosition;
            Vector2 size = rect.size;
            change();
            anchoredPosition = position;
            if (rect.size != size) DimensionsChanged();
        }

        // The UI components on this object hear that their rectangle changed size.
        void DimensionsChanged()
        {
            if (gameObject == null) return;
            foreach (MonoBehaviour b in GetComponents<MonoBehaviour>())
                if (b.isActiveAndEnabled) PlayerLoopDriver.SendMessage(b, "OnRectTransformDimensionsChange");
        }
    }
}
