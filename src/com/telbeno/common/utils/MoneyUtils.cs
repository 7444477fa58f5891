/*
 * Formats an amount given in cents either as pt-BR currency text or as English words ending in
 * "Reais" and "Cents". centsToDollarWords splits the decimal text into whole and fractional parts.
 * GetWords cuts the whole part into three-digit groups from the right and adds scale names, and
 * GetWord spells out each group below 1000.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace com.telbeno.common.utils
{
    public class MoneyUtils
    {
        private static CultureInfo cultureInfo = new CultureInfo("pt-BR");

        public static string centsToDollarString(long centsValue)
        {
            // Sets the negative-amount pattern on the shared culture before formatting; 12345
            // cents become the value 123.45, shown with two decimals.
            cultureInfo.NumberFormat.CurrencyNegativePattern = 2;
            return string.Format(cultureInfo, "{0:C2}", centsValue / 100.0);
        }

        public static string centsToDollarWords(int centsValue)
        {
            string afterFloatingPoint = "";

            // Convert the value in dollars to string, replace dot with comma, separate after floating point
            string beforeFloatingPoint = (centsValue / 100.0).ToString().Replace(".", ",");
            // Whatever the current culture's separator, it is now a comma; a whole amount such as
            // 500 cents gives "5" with no comma, so no Cents part is added.
            if (beforeFloatingPoint.Contains(","))
            {
                // A single fractional digit is padded, e.g. 12350 cents give "123,5", so the cents
                // part becomes "50" and the whole part "123".
                afterFloatingPoint = beforeFloatingPoint.Substring(beforeFloatingPoint.IndexOf(",") + 1);

                // Complete to the right forcefully with zeroes
                afterFloatingPoint = afterFloatingPoint.PadRight(2, '0');

                // Remove the decimal part from the dollar value part
                beforeFloatingPoint = beforeFloatingPoint.Remove(beforeFloatingPoint.IndexOf(","));
            }

            string dollars = GetWords(beforeFloatingPoint);
            // An empty spelling only comes from a zero whole part, e.g. 0 or 35 cents both start
            // with "Zero Reais".
            dollars += dollars == "" ? "Zero Reais" : " Reais";

            if (afterFloatingPoint.Length > 0)
            {
                // Tracing 12350 gives "One Hundred Twenty Three Reais and Fifty Cents".
                dollars = dollars + " and " + GetWords(afterFloatingPoint) + " Cents";
            }

            return dollars;
        }

        private static string GetWords(string input)
        {
            // An int amount in cents has at most eight whole digits, so at most three groups are
            // used and " Million " is the highest scale reached.
            string[] scales = new string[] { "", " Thousand ", " Million ", " Billion " };

            int scaleIndex = 0;
            string words = "";
            while (input.Length > 0)
            {
                string group = (input.Length < 3) ? input : input.Substring(input.Length - 3);

                input = (input.Length < 3) ? "" : input.Remove(input.Length - 3);
                // Groups are prepended, e.g. "1234" yields "234" and then "1", giving "One
                // Thousand Two Hundred Thirty Four".
                words = GetWord(int.Parse(group)) + scales[scaleIndex] + words;

                scaleIndex++;
            }

            return words;
        }

        /// <summary>
        /// Spells 1 to 999 and returns an empty string for 0: hundreds, then tens from 20 up, then
        /// the remaining 1 to 19, each indexing its array at the value minus one.
        /// </summary>
        private static string GetWord(int number)
        {
            string[] one = new string[] { "One",
                                            "Two",
                                            "Three",
                                            "Four",
                                            "Five",
                                            "Six",
                                            "Seven",
                                            "Eight",
                                            "Nine",
                                            "Ten",
                                            "Eleven",
                                            "Twelve",
                                            "Thirteen",
                                            "Fourteen",
                                            "Fifteen",
                                            "Sixteen",
                                            "Seventeen",
                                            "Eighteen",
                                            "Nineteen"};

            string[] ten = new string[] { "Ten",
                                             "Twenty",
                                             "Thirty",
                                             "Fourty",
                                             "Fifty",
                                             "Sixty",
                                             "Seventy",
                                             "Eighty",
                                             "Ninety"};

            string words = "";

            if (number > 99 && number < 1000)
            {
                int i = number / 100;
                words = words + one[i - 1] + " Hundred ";
                number %= 100;
            }

            if (number > 19 && number < 100)
            {
                int i = number / 10;
                words = words + ten[i - 1] + " ";
                number %= 10;
            }

            if (number > 0 && number < 20)
            {
                words += one[number - 1];
            }

            return words;
        }
    }
}
