using System.Collections.Generic;

namespace com.telbeno.cabinet.network
{
    /// <summary>
    /// Server messages that a failed bill confirmation can carry.
    /// </summary>
    public static class ErrorConst
    {
        /// <summary>
        /// Messages that refuse the bill itself rather than the request: the bill counts as
        /// returned.
        /// </summary>
        public static readonly List<string> billWarnings = new List<string>
        {
            "Bill inserted takes credit meter over limit."
        };
    }
}
