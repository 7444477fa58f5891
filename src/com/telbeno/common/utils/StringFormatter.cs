/*
 * Replaces each literal key in Str with its value's text, in dictionary order; e.g. "Total: N"
 * with Set("N", 5) gives "Total: 5". A null value throws.
 */
using System.Collections.Generic;
using System.Linq;

namespace com.telbeno.common.utils
{
    public class StringFormatter
    {
        public string Str { get; set; }
        public Dictionary<string, object> Parameters { get; set; }

        public StringFormatter(string p_str)
        {
            Str = p_str;
            Parameters = new Dictionary<string, object>();
        }

        public void Set(string key, object val) => Parameters[key] = val;

        public override string ToString()
        {
            return Parameters.Aggregate(Str,
                    (string current, KeyValuePair<string, object> parameter) => current.Replace(parameter.Key, parameter.Value.ToString()));
        }

    }
}
