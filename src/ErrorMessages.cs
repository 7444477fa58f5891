/// <summary>
/// Text helpers for the error screens' messages.
/// </summary>
public static class ErrorMessages
{
    /// <summary>
    /// The text with its first letter upper-cased ("erro" gives "Erro"); null stays null.
    /// </summary>
    public static string CapitalizeFirstLetter(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        return char.ToUpper(text[0]) + text.Substring(1);
    }
}
