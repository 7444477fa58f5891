/*
 * A UI Text that, with a bitmap (non-dynamic) font, can choose the font size that fits its rect.
 * It measures the text glyph by glyph, then grows or shrinks the size one step at a time between
 * the min and max bounds. Rescaling runs when autoScale is set, when the text length changes and
 * when the rect changes size. Setting text also raises OnTextValueChanged when the string differs
 * from the last one seen.
 */
using UnityEngine;
using UnityEngine.UI;

public class CustomText : Text
{
    [SerializeField] private bool m_autoScale = false;
    [SerializeField] private int m_BitmapMinSize = 5;
    [SerializeField] private int m_BitmapMaxSize = 300;
    [SerializeField] private Vector2Int m_Padding = Vector2Int.zero;

    /// <summary>
    /// Text length at the last rescale; -1 makes the first assignment rescale.
    /// </summary>
    private int m_LastTextCharsCount = -1;
    private string lastTextValue = "";

    public event System.Action OnTextValueChanged;

    /// <summary>
    /// The size the font asset was built at; bitmap measurements are scaled by FSize divided by
    /// this.
    /// </summary>
    private int m_OriginalFontSize { get { return font.fontSize; } }

    public bool BitmapFont { get { return !font.dynamic; } }

    public bool autoScale
    {
        get { return m_autoScale; }
        set
        {
            // Bitmap fonts get overflow on both axes, so the layout neither wraps nor cuts the
            // text while its size is being fitted.
            if (value && BitmapFont)
            {
                horizontalOverflow = HorizontalWrapMode.Overflow;
                verticalOverflow = VerticalWrapMode.Overflow;
            }
            m_autoScale = value;
            DoAutoScale();
        }
    }

    public int FSize { get => fontSize; set => fontSize = value; }
    public int bMFontResizeMinSize
    {
        get => m_BitmapMinSize;
        set => m_BitmapMinSize = Mathf.Clamp(value, 1, int.MaxValue);
    }

    public int bMFontResizeMaxSize
    {
        get => m_BitmapMaxSize;
        set => m_BitmapMaxSize = Mathf.Clamp(value,  1, int.MaxValue);
    }

    public Vector2Int bMPadding { get => m_Padding; set => m_Padding = value; }

    public override string text
    {
        get => base.text;
        set
        {
            base.text = value;
            // Only a change in length rescales, so an edit that keeps the same length keeps the
            // current size.
            if (m_LastTextCharsCount != base.text.Length)
            {
                DoAutoScale();
                m_LastTextCharsCount = base.text.Length;
            }
            if(!string.Equals(lastTextValue, value))
            {
                OnTextValueChanged?.Invoke();
                lastTextValue = value;
            }
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Seeds the last value so that enabling the component does not count as a change.
        lastTextValue = text;
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        ForceAutoScale();
    }

    private Rect RectTransformToRect(RectTransform rTransform)
    {
        return new Rect(rTransform.anchoredPosition, rTransform.rect.size);
    }

    private void GetTextDimensions(out float width, out float height)
    {
        width = 0;
        height = 0;
        float lW = 0f;
        float lH = 0f;
        // Width is the widest line, and height is the sum of all line heights.
        string[] lines = text.Split('\n');
        foreach (string line in lines)
        {
            if (BitmapFont)
                GetLineDimensions(line, out lW, out lH);
            else
                GetTextLineDimensions(line, out lW, out lH);
            width = Mathf.Max(width, lW);
            height += lH;
        }
    }

    private void GetLineDimensions(string line, out float width, out float height)
    {
        width = 0;
        height = 0;
        CharacterInfo cInfo;
        int idx = 0;
        int lastIndex = line.Length - 1;
        // Glyph metrics are at the font's native size, so each one is scaled; for example, native
        // 20 and FSize 30 give a factor of 1.5.
        float factor = (float)FSize / m_OriginalFontSize;
        height = (font.lineHeight) * factor;
        foreach (char c in line)
        {
            font.GetCharacterInfo(c, out cInfo);
            // Every glyph but the last adds its advance; the last adds only its visible width, so
            // trailing spacing is not counted.
            width += (idx == lastIndex)? (cInfo.glyphWidth * factor) : (cInfo.advance * factor);
            idx++;
        }
    }

    private void GetTextLineDimensions(string line, out float width, out float height)
    {
        width = 0;
        height = 0;
        CharacterInfo cInfo;
        int idx = 0;
        int lastIndex = line.Length - 1;
        float h = 0f;
        foreach (char c in line)
        {
            // Metrics are taken at the current size. Line height is the tallest glyph, so an empty
            // line adds zero height.
            font.GetCharacterInfo(c, out cInfo, fontSize);
            width += (idx == lastIndex) ? cInfo.glyphWidth : cInfo.advance;
            idx++;
            h = Mathf.Max(h, cInfo.glyphHeight);
        }
        height = h;
    }

    private void DoAutoScale()
    {
        if (font == null) { return; }
        if (font.dynamic || !m_autoScale) { return; }
        CharacterInfo[] charInfos = font.characterInfo;
        Vector2 cSize = RectTransformToRect(rectTransform).size;
        // Available area minus padding, never less than 1.
        float height = Mathf.Clamp(cSize.y - m_Padding.y, 1f, int.MaxValue);
        float width = Mathf.Clamp(cSize.x - m_Padding.x, 1f, int.MaxValue);
        float tWidth = 0f;
        float tHeight = 0f;
        font.RequestCharactersInTexture(text);
        GetTextDimensions(out tWidth, out tHeight);
        // Grows one step while both sides still fit, then shrinks while either side overflows. For
        // example, if the text fits at 24 and overflows at 25, growth stops at 25 and the second
        // loop steps back to 24.
        while ((tWidth < width) && (tHeight < height) && (FSize < m_BitmapMaxSize))
        {
            FSize++;
            font.RequestCharactersInTexture(text, FSize);
            GetTextDimensions(out tWidth, out tHeight);
        }
        while ((tWidth > width || tHeight > height) && FSize > m_BitmapMinSize)
        {
            FSize--;
            font.RequestCharactersInTexture(text, FSize);
            GetTextDimensions(out tWidth, out tHeight);
        }
        base.fontSize = FSize;
        SetVerticesDirty();
    }

    public void ForceAutoScale()
    {
        DoAutoScale();
    }
}
