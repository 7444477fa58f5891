/*
 * Exception carrying whether the fault needs a lockup, the corrupted path if known, a message for
 * the screen and an error type; HAL loading lets it escape instead of marking the key failed.
 */
using System;

namespace com.telbeno.common.storage
{
    public class SecurityException : Exception
    {
        public bool lockup;
        public string corruptedPath = null;
        public string screenMessage;
        public SecurityExceptionType type;

        /// <summary>
        /// Sets only the message, path and lockup; screenMessage and type stay at their defaults
        /// until assigned.
        /// </summary>
        public SecurityException(string message, string corruptedPath = null, bool lockup = false) :
            base(message)
        {
            this.corruptedPath = corruptedPath;
            this.lockup = lockup;
        }
    }
}
