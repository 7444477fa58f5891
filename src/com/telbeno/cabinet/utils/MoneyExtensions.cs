using com.telbeno.common.utils;

namespace com.telbeno.cabinet.utils
{
    public static class MoneyExtensions
    {
        /// <summary>
        /// A value in cents as dollar text, e.g. 500 gives the text of $5.00.
        /// </summary>
        public static string FormatToCurrency(this int cents)
        {
            return MoneyUtils.centsToDollarString(cents);
        }
    }
}
