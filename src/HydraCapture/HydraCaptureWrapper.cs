/*
 * Binds the native hydracapture.dll entry points through P/Invoke. capture fills a bitmap pointer
 * passed by ref for the given monitor and size, save writes that pointer's bitmap to a file, and
 * dispose frees it. The Int32 results are returned to the caller as they are.
 */
using System;
using System.Runtime.InteropServices;

namespace HydraCapture {
    public class HydraCaptureWrapper {
        [DllImport("hydracapture.dll", EntryPoint = "initialize")]
        public static extern Int32 initialize();

        [DllImport("hydracapture.dll", EntryPoint = "capture")]
        public static extern Int32 capture(ref IntPtr bitmapPtr, bool interpolation, bool showCursor,
            int monitorIndex, int width,
            int height);

        [DllImport("hydracapture.dll", EntryPoint = "save")]
        public static extern Int32 save(IntPtr bitmapPtr, string filename);

        [DllImport("hydracapture.dll", EntryPoint = "dispose")]
        public static extern void dispose(IntPtr bitmapPtr);
    }
}
