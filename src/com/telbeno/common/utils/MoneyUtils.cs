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
            cultureInfo.NumberFormat.CurrencyNegativePattern = 2;
            return string.Format(cultureInfo, "{0:C2}", centsValue / 100.0);
        }

        public static string centsToDollarWords(int centsValue)
        {
            string afterFloatingPoint = "";

            // Convert the value in dollars to string, replace dot with comma, separate after floating point
            string beforeFloatingPoint = (centsValue / 100.0).ToString().Replace(".", ",");
            if (beforeFloatingPoint.Contains(","))
            {
                afterFloatingPoint = beforeFloatingPoint.Substring(beforeFloatingPoint.IndexOf(",") + 1);

                // Complete to the right forcefully with zeroes
                afterFloatingPoint = afterFloatingPoint.PadRight(2, '0');

                // Remove the decimal part from the dollar value part
                beforeFloatingPoint = beforeFloatingPoint.Remove(beforeFloatingPoint.IndexOf(","));
            }

            string dollars = GetWords(beforeFloatingPoint);
            dollars += dollars == "" ? "Zero Reais" : " Reais";

            if (afterFloatingPoint.Length > 0)
            {
                dollars = dollars + " and " + GetWords(afterFloatingPoint) + " Cents";
            }

            return dollars;
        }

        private static string GetWords(string input)
        {
            string[] t = new string[] { "", " Thousand ", " Million ", " Billion " };

            int n = 0;
            string s = "";
            while (input.Length > 0)
            {
                string h = (input.Length < 3) ? input : input.Substring(input.Length - 3);

                input = (input.Length < 3) ? "" : input.Remove(input.Length - 3);
                s = GetWord(int.Parse(h)) + t[n] + s;

                n++;
            }

            return s;
        }

        private static string GetWord(int no)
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

            string s = "";

            if (no > 99 && no < 1000)
            {
                int i = no / 100;
                s = s + one[i - 1] + " Hundred ";
                no %= 100;
            }

            if (no > 19 && no < 100)
            {
                int i = no / 10;
                s = s + ten[i - 1] + " ";
                no %= 10;
            }

            if (no > 0 && no < 20)
            {
                s += one[no - 1];
            }

            return s;
        }
    }
}
