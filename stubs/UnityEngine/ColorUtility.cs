// Stand-in for Unity's ColorUtility: colours from HTML strings (#RGB, #RRGGBB, #RGBA, #RRGGBBAA, or a colour name).
using System;
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (!htmlString.StartsWith("#")) return TryParseName(htmlString, out color);
            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                string wide = "";
                foreach (char ch in hex) wide += new string(ch, 2);
                hex = wide;
            }
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value)) return false;
            if (hex.Length == 6) value = (value << 8) | 0xFF;
            color = new Color32((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
            return true;
        }

        static bool TryParseName(string name, out Color color)
        {
            // Only these nine names, with gray as a spelling of grey, are known here; Unity
            // accepts more, such as orange, navy and purple.
            switch (name.ToLowerInvariant())
            {
                case "red": color = Color.red; return true;
                case "green": color = Color.green; return true;
                case "blue": color = Color.blue; return true;
                case "white": color = Color.white; return true;
                case "black": color = Color.black; return true;
                case "yellow": color = Color.yellow; return true;
                case "cyan": color = Color.cyan; return true;
                case "magenta": color = Color.magenta; return true;
                case "grey":
                case "gray": color = Color.gray; return true;
                default: color = new Color(0f, 0f, 0f, 1f); return false;
            }
        }
    }
}
