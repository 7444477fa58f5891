using UnityEngine.UI;

public static class Extensions_UIText
{
    /// <summary>
    /// Method to set any string in a text component
    /// </summary>
    /// <param name="component"> Components </param>
    /// <param name="text"> string text </param>
    public static void SetText (this Text component, string text)
    {
        // The value is assigned as given, with nothing trimmed or checked.
        component.text = text;
    }
}
