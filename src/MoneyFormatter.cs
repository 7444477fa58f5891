using System.Globalization;

/// <summary>
/// Money as the screens show it, in Brazilian reais with two decimals ("R$ 1.234,56"). Values come
/// in cents unless inCents is false.
/// </summary>
public static class MoneyFormatter
{
    private static readonly CultureInfo culture = CreateCulture();

    private static CultureInfo CreateCulture()
    {
        var info = (CultureInfo)new CultureInfo("pt-BR").Clone();
        info.NumberFormat.CurrencySymbol = "R$";
        info.NumberFormat.CurrencyPositivePattern = 0; // "R$1,00"
        info.NumberFormat.CurrencyNegativePattern = 1; // "-R$1,00"
        return info;
    }

    private static string Amount(double value, bool inCents)
    {
        return (inCents ? value / 100.0 : value).ToString("N2", culture);
    }

    /// <summary>"R$ 12,34"</summary>
    public static string format(double value, bool inCents = true)
    {
        return FormatWithSpace(value, inCents);
    }

    /// <summary>"R$ 12,34"</summary>
    public static string FormatWithSpace(double value, bool inCents = true)
    {
        string amount = Amount(System.Math.Abs(value), inCents);
        return (value < 0 ? "-" : "") + culture.NumberFormat.CurrencySymbol + " " + amount;
    }

    /// <summary>"R$12,34"</summary>
    public static string formatWithoutSpace(double value, bool inCents = true)
    {
        return (inCents ? value / 100.0 : value).ToString("C2", culture);
    }

    /// <summary>"12,34"</summary>
    public static string formatWithoutSpaceAndDollar(double value, bool inCents = true)
    {
        return Amount(value, inCents);
    }
}
