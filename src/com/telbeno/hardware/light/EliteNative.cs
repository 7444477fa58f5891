/*
 * Declares the native LED library entry points and chooses between the 32-bit and 64-bit form of
 * exports whose size parameter or return value changes width. Several exports are bound twice
 * under the same EntryPoint, once with UInt32 and once with UInt64 size types. The public wrappers
 * qlcGetFrame, qlcSerializePattern, qlcWriteFrame and qlcDevCtl pick one of the two by IsX86.
 * IsX86 comes from the processor architecture recorded in the wrapper assembly file and is cached
 * after the first successful read. Results from 64-bit forms are narrowed to their low 32 bits, so
 * callers always get a UInt32.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace com.telbeno.hardware.light
{
    public class EliteNative
    {
        /// <summary>
        /// Every extern in this class binds to this native library.
        /// </summary>
        private const string LIB_NAME = "qled.dll";
        /// <summary>
        /// Read only as a file path by IsX86 to decide the native call width.
        /// </summary>
        private const string WRAPPER_NAME = "Quixant.LibQLed.dll";
        /// <summary>
        /// Null until IsX86 first succeeds, then holds the cached answer.
        /// </summary>
        private static bool? _isX86 = null;

        internal delegate IntPtr PatternRetrieverDelegate(IntPtr h, Int32 index);

        /// <summary>
        /// device_id must be a zero-terminated byte string, as EliteNativeChannel.ToCString builds;
        /// EliteNativeChannel treats a returned handle of -1 as failure.
        /// </summary>
        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr qlcOpen([MarshalAs(UnmanagedType.LPStr)] byte[] device_id);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int qlcInit([MarshalAs(UnmanagedType.LPStr)] byte[] device_id);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int qlcShutdown([MarshalAs(UnmanagedType.LPStr)] byte[] device_id);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern void qlcClose(IntPtr qlHandle);

        /// <summary>
        /// qlcWriteFrame32 and qlcWriteFrame64 bind to the same export and differ only in the width
        /// of strip_size; call qlcWriteFrame rather than either directly.
        /// </summary>
        [DllImport(LIB_NAME, EntryPoint = "qlcWriteFrame", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int qlcWriteFrame32(IntPtr qlHandle, [MarshalAs(UnmanagedType.LPArray)] byte[] led, UInt32 strip_size);

        [DllImport(LIB_NAME, EntryPoint = "qlcWriteFrame", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int qlcWriteFrame64(IntPtr qlHandle, [MarshalAs(UnmanagedType.LPArray)] byte[] led, UInt64 strip_size);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int qlcGetLastError(IntPtr qlHandle);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int qlcSetPlaybackMode(IntPtr hDev, int mode);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int qlcFlush(IntPtr hDev);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr qlcCreatePattern(Int32 n_channels, [MarshalAs(UnmanagedType.LPArray)] Int32[] channel_size);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int qlcGetPatternInfo(IntPtr hPattern, out Int32 n_channels, out Int32 n_frames, [MarshalAs(UnmanagedType.LPArray)] Int32[] led_per_channel);

        /// <summary>
        /// This form takes led_per_channel as a raw pointer, so a caller can pass IntPtr.Zero or
        /// unmanaged memory instead of a managed array.
        /// </summary>
        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int qlcGetPatternInfo(IntPtr hPattern, out Int32 n_channels, out Int32 n_frames, IntPtr led_per_channel);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr qlcDeserializePattern([MarshalAs(UnmanagedType.LPArray)] byte[] pattern_stream);

        /// <summary>
        /// Four bindings share this export: two widths of the size return value, each with a
        /// managed-array or raw-pointer buffer; qlcSerializePattern chooses among them.
        /// </summary>
        [DllImport(LIB_NAME, EntryPoint = "qlcSerializePattern", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern UInt32 qlcSerializePattern32(IntPtr hPattern, [MarshalAs(UnmanagedType.LPArray)] byte[] pattern_buffer);

        [DllImport(LIB_NAME, EntryPoint = "qlcSerializePattern", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern UInt64 qlcSerializePattern64(IntPtr hPattern, [MarshalAs(UnmanagedType.LPArray)] byte[] pattern_buffer);

        [DllImport(LIB_NAME, EntryPoint = "qlcSerializePattern", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern UInt32 qlcSerializePattern32(IntPtr hPattern, IntPtr pattern_buffer);

        [DllImport(LIB_NAME, EntryPoint = "qlcSerializePattern", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern UInt64 qlcSerializePattern64(IntPtr hPattern, IntPtr pattern_buffer);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int qlcSetFrame(IntPtr hPattern, Int32 frame_duration, Int32 ch, Int32 f, [MarshalAs(UnmanagedType.LPArray)] byte[] led);

        /// <summary>
        /// The return width depends on the process, so use the qlcGetFrame wrapper, which narrows
        /// the result to 32 bits.
        /// </summary>
        [DllImport(LIB_NAME, EntryPoint = "qlcGetFrame", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern UInt32 qlcGetFrame32(IntPtr hPattern, Int32 ch, Int32 f, out Int32 frame_duration, [MarshalAs(UnmanagedType.LPArray)] byte[] led);

        [DllImport(LIB_NAME, EntryPoint = "qlcGetFrame", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern UInt64 qlcGetFrame64(IntPtr hPattern, Int32 ch, Int32 f, out Int32 frame_duration, [MarshalAs(UnmanagedType.LPArray)] byte[] led);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int qlcStorePattern(IntPtr hDev, IntPtr hPattern, Int32 index);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr qlcGetAutoPattern(IntPtr hDev, Int32 index);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr qlcGetFlashPattern(IntPtr hDev, Int32 index);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern Int32 qlcPlayPatternPolicy(IntPtr hPattern, Int32 policy);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int qlcPlayPattern(IntPtr hPattern);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int qlcStopPattern(IntPtr hPattern);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int qlcWaitPattern(IntPtr hPattern, Int64 timeout_ms);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int qlcPlayPattern(IntPtr hPattern, [MarshalAs(UnmanagedType.LPArray)] byte[] deviceList);

        [DllImport(LIB_NAME, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern void qlcReleasePattern(IntPtr hPattern);

        /// <summary>
        /// Like qlcWriteFrame, the two forms differ only in the width of ctl_data_size; qlcDevCtl
        /// chooses.
        /// </summary>
        [DllImport(LIB_NAME, EntryPoint = "qlcDevCtl", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int qlcDevCtl32(IntPtr hDev, int ctl_code, IntPtr ctl_data, UInt32 ctl_data_size);

        [DllImport(LIB_NAME, EntryPoint = "qlcDevCtl", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int qlcDevCtl64(IntPtr hDev, int ctl_code, IntPtr ctl_data, UInt64 ctl_data_size);

        /// <summary>
        /// Anything other than an X86 assembly, such as AMD64 or MSIL, counts as 64-bit here. If
        /// GetAssemblyName throws, for example because the file cannot be found, the exception
        /// reaches the caller and the cache stays null, so the next read tries again.
        /// </summary>
        public static bool IsX86
        {
            get
            {
                if (_isX86.HasValue)
                    return (bool)_isX86;

                _isX86 = (AssemblyName.GetAssemblyName(WRAPPER_NAME).ProcessorArchitecture == ProcessorArchitecture.X86);

                return (bool)_isX86;
            }
        }

        public static UInt32 qlcGetFrame(IntPtr hPattern, Int32 ch, Int32 f, out Int32 frame_duration, [MarshalAs(UnmanagedType.LPArray)] byte[] led)
        {
            if (!IsX86)
                return (UInt32)(qlcGetFrame64(hPattern, ch, f, out frame_duration, led) & 0xFFFFFFFF);

            return qlcGetFrame32(hPattern, ch, f, out frame_duration, led);
        }

        public static UInt32 qlcSerializePattern(IntPtr hPattern, byte[] pattern_buffer)
        {
            if (!IsX86)
            {
                // A null buffer goes to the IntPtr overload as a zero pointer instead of being
                // marshalled as a managed array.
                if (pattern_buffer == null)
                    return (UInt32)(qlcSerializePattern64(hPattern, IntPtr.Zero) & 0xFFFFFFFF);

                return (UInt32)(qlcSerializePattern64(hPattern, pattern_buffer) & 0xFFFFFFFF);
            }

            if (pattern_buffer == null)
                return qlcSerializePattern32(hPattern, IntPtr.Zero);

            return qlcSerializePattern32(hPattern, pattern_buffer);
        }

        public static int qlcWriteFrame(IntPtr qlHandle, byte[] led, UInt32 strip_size)
        {
            if (IsX86)
                return qlcWriteFrame32(qlHandle, led, strip_size);

            // strip_size widens implicitly from UInt32 to UInt64, so the 64-bit path accepts the
            // same argument.
            return qlcWriteFrame64(qlHandle, led, strip_size);
        }

        public static int qlcDevCtl(IntPtr hDev, int ctl_code, IntPtr ctl_data, UInt32 ctl_data_size)
        {
            if (IsX86)
                return qlcDevCtl32(hDev, ctl_code, ctl_data, ctl_data_size);

            // ctl_data_size is widened to UInt64 the same way as in qlcWriteFrame.
            return qlcDevCtl64(hDev, ctl_code, ctl_data, ctl_data_size);
        }
    }
}
