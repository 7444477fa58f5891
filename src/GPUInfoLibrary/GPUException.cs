using System;

namespace GPUInfoLibrary {
    /// <summary>
    /// A GPU vendor library call that returned an error code; the message names the error.
    /// </summary>
    public class GPUException : Exception {
        public GPUException(string message) : base(message) { }
    }
}
