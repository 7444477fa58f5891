/*
 * Wraps one native LED device handle: the constructor opens it by name and sets playback mode 2,
 * Write sends a frame and Close releases it. Any negative native result becomes an IOException.
 */
using System;
using System.Text;

namespace com.telbeno.hardware.light
{
    public class EliteNativeChannel
    {
        public IntPtr handle;

        public EliteNativeChannel(string deviceName)
        {
            handle = EliteNative.qlcOpen(ToCString(deviceName));
            // Only -1 counts as a failed open here; other handle values are accepted.
            if (handle.ToInt64() == -1)
                throw new System.IO.IOException();

            if (EliteNative.qlcSetPlaybackMode(handle, 2) < 0)
                throw new System.IO.IOException();
        }

        public void Write(ref byte[] data)
        {
            // The LED count is the byte length divided by three, e.g. 48 bytes gives 16; one or
            // two trailing bytes are not counted.
            if (EliteNative.qlcWriteFrame(handle, data, (uint)data.Length / 3) < 0)
                throw new System.IO.IOException();
        }
        public void Flush()
        {
            if (EliteNative.qlcFlush(handle) < 0)
                throw new System.IO.IOException();
        }
        public void Close()
        {
            // Close can be called repeatedly: after the first call the handle is zero and later
            // calls return at once.
            if (this.handle == IntPtr.Zero)
                return;

            EliteNative.qlcClose(this.handle);
            this.handle = IntPtr.Zero;
        }
        /// <summary>
        /// Returns the ASCII bytes plus one zero terminator; a null or empty string gives just the
        /// terminator, and characters outside ASCII are encoded as '?'.
        /// </summary>
        internal static byte[] ToCString(string s)
        {
            if (String.IsNullOrEmpty(s))
                return new byte[] { 0 };

            byte[] str = Encoding.ASCII.GetBytes(s);

            byte[] cstr = new byte[str.Length + 1];
            Array.Clear(cstr, 0, cstr.Length);
            Array.Copy(str, cstr, str.Length);

            return cstr;
        }
        /// <summary>
        /// Decodes bytes up to the first zero, or the whole array if none; a null array or a
        /// leading zero gives an empty string.
        /// </summary>
        internal static string FromCString(byte[] cstr)
        {
            int i = 0;

            if (cstr == null)
                return String.Empty;

            foreach (byte b in cstr)
            {
                if (b == 0)
                    break;
                i++;
            }

            if (i > 0)
                return Encoding.ASCII.GetString(cstr, 0, i);

            return String.Empty;
        }
    }
}
