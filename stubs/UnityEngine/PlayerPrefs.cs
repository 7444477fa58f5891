// Stand-in for Unity's UnityEngine.PlayerPrefs: small values kept by key in a file under the data folder.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        // One "key<TAB>value" line each, with backslash, tab and line breaks escaped.
        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath, Encoding.UTF8))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
                return values;
            }
        }

        static void Set(string key, string value)
        {
            lock (typeof(PlayerPrefs))
            {
                Values[key] = value;
                var lines = new List<string>();
                foreach (KeyValuePair<string, string> pair in values) lines.Add(Escape(pair.Key) + "\t" + Escape(pair.Value));
                // Each Set rewrites the whole file at once, while Unity keeps changes in memory
                // until PlayerPrefs.Save is called or the application quits.
                File.WriteAllLines(FilePath, lines, Encoding.UTF8);
            }
        }

        static string Get(string key)
        {
            lock (typeof(PlayerPrefs)) return Values.TryGetValue(key, out string value) ? value : null;
        }

        public static bool HasKey(string key)
        {
            return Get(key) != null;
        }

        public static void SetInt(string key, int value)
        {
            Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static int GetInt(string key, int defaultValue)
        {
            return int.TryParse(Get(key), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int v) ? v : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Set(key, value);
        }

        public static string GetString(string key)
        {
            return Get(key) ?? "";
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        static string Unescape(string s)
        {
            var b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
                char c = s[++i];
                b.Append(c == 't' ? '\t' : c == 'r' ? '\r' : c == 'n' ? '\n' : c);
            }
            return b.ToString();
        }
    }
}
