using UnityEngine;
using UnityEngine.UI;

public static class GraphicExtensions
{
    /// <summary>
    /// Sets the alpha of the graphic's colour and keeps its RGB.
    /// </summary>
    public static void SetAlpha(this Graphic graphic, float alpha)
    {
        Color color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }

    public static void SetColor(this Image image, Color color)
    {
        image.color = color;
    }
}
