/*
 * Picks a native GPU statistics library by graphics vendor and wraps it behind IGPUInfo.
 * createGPUInfo maps NVIDIA and AMD to their own wrappers, and maps every other vendor value to a
 * dummy wrapper. All three wrappers work the same way over a different DLL. Each constructor
 * initializes its library and throws GPUException, with the library's own text, for a non-zero
 * status code. Most string getters lend the library a caller-owned buffer; the device name is read
 * from a pointer the library returns. Dispose, or the finalizer, calls the library's destroy at
 * most once per instance.
 */
using System;
using System.Runtime.InteropServices;

using com.telbeno.cabinet;
using com.telbeno.common.log;

namespace GPUInfoLibrary {
    public class GPUInfoFactory {

        /// <summary>
        /// Any vendor other than NVIDIA or AMD gets the DummyGPUInfo wrapper. Each branch
        /// constructs a wrapper, so a failed native initialize surfaces here as a GPUException. A
        /// DLL that cannot be loaded raises DllNotFoundException on the first native call, which is
        /// the one in the constructor.
        /// </summary>
        public static IGPUInfo createGPUInfo(GRAPHICS_VENDOR vendor) {
            if (vendor == GRAPHICS_VENDOR.NVIDIA) {
                return new NvidiaGPUInfo();
            } else if (vendor == GRAPHICS_VENDOR.AMD) {
                return new AMDGPUInfo();
            } else {
                return new DummyGPUInfo();
            }
        }

        /// <summary>
        /// Wraps NVIDIA_GPU_INFO.dll. Its lifetime is tracked by two flags, and the string getters
        /// either fill a temporary unmanaged buffer or read a library-owned pointer.
        /// </summary>
        private class NvidiaGPUInfo : IGPUInfo {

            /// <summary>
            /// Entry points are bound by name when first called, so a missing export raises
            /// EntryPointNotFoundException only when that method runs.
            /// </summary>
            [DllImport("NVIDIA_GPU_INFO.dll", EntryPoint = "initialize")]
            private static extern int initialize();

            [DllImport("NVIDIA_GPU_INFO.dll", EntryPoint = "destroy")]
            private static extern void destroy();

            [DllImport("NVIDIA_GPU_INFO.dll", EntryPoint = "updateStats")]
            private static extern void updateStats();

            [DllImport("NVIDIA_GPU_INFO.dll", EntryPoint = "getDriverVersion")]
            private static extern int getDriverVersion(IntPtr ansiStr);

            [DllImport("NVIDIA_GPU_INFO.dll", EntryPoint = "getMemoryDedicated")]
            private static extern int getMemoryDedicated(IntPtr ansiStr);

            [DllImport("NVIDIA_GPU_INFO.dll", EntryPoint = "getMemoryAvailable")]
            private static extern int getMemoryAvailable(IntPtr ansiStr);

            [DllImport("NVIDIA_GPU_INFO.dll", EntryPoint = "getCurrentGPUTemperature")]
            private static extern int getCurrentGPUTemperature(IntPtr ansiStr);

            [DllImport("NVIDIA_GPU_INFO.dll", EntryPoint = "getDeviceCount")]
            private static extern int getDeviceCount();

            [DllImport("NVIDIA_GPU_INFO.dll", EntryPoint = "getDeviceName")]
            private static extern IntPtr getDeviceName();

            [DllImport("NVIDIA_GPU_INFO.dll", EntryPoint = "getStatusCodeMessage")]
            private static extern IntPtr getStatusCodeMessage(int code);

            /// <summary>
            /// Becomes true on the first Dispose. It makes every later Dispose and the finalizer
            /// skip destroy.
            /// </summary>
            private bool finalized = false;
            /// <summary>
            /// Stays false when the constructor throws, so Dispose then skips destroy for a library
            /// whose initialize failed.
            /// </summary>
            private bool initialized = false;

            public NvidiaGPUInfo() {
                // A status of 0 means success. Any other value is turned into text by the
                // library's getStatusCodeMessage before throwing, so no instance is returned.
                int code = initialize();
                if (code != 0) {
                    throw new GPUException(getErrorMessage(code));
                }
                initialized = true;
            }

            /// <summary>
            /// Runs when the object is collected. It relies on Dispose's own guards, so destroy is
            /// reached at most once through either path.
            /// </summary>
            ~NvidiaGPUInfo() {
                if (!finalized) Dispose();
            }

            public void update() {
                updateStats();
            }

            /// <summary>
            /// The pointer comes from the library and is only read here, never freed, so the
            /// message text stays owned by the native side.
            /// </summary>
            public string getErrorMessage(int code) {
                return Marshal.PtrToStringAnsi(getStatusCodeMessage(code));
            }

            public string getDriverVersion() {
                // This 256-byte unmanaged buffer belongs to the caller. The library writes a
                // null-terminated ANSI string into it, the text is copied into a managed string,
                // and the buffer is freed before returning.
                IntPtr driverVersion = Marshal.AllocHGlobal(256);
                getDriverVersion(driverVersion);
                var ret = Marshal.PtrToStringAnsi(driverVersion);
                Marshal.FreeHGlobal(driverVersion);
                return ret;
            }

            public string getMemoryDedicated() {
                // Uses the same caller-owned 256-byte buffer as getDriverVersion: the library
                // fills it, the ANSI text is copied out, then the buffer is freed.
                IntPtr memoryDedicated = Marshal.AllocHGlobal(256);
                getMemoryDedicated(memoryDedicated);
                var ret = Marshal.PtrToStringAnsi(memoryDedicated);
                Marshal.FreeHGlobal(memoryDedicated);
                return ret;
            }

            public string getMemoryAvailable() {
                // Uses the same fill, copy and free sequence on a 256-byte buffer.
                IntPtr memoryAvailable = Marshal.AllocHGlobal(256);
                getMemoryAvailable(memoryAvailable);
                var ret = Marshal.PtrToStringAnsi(memoryAvailable);
                Marshal.FreeHGlobal(memoryAvailable);
                return ret;
            }

            public string getCurrentDeviceName() {
                // Unlike the buffer getters, this reads a pointer returned by the library and does
                // not free it.
                return Marshal.PtrToStringAnsi(getDeviceName());
            }

            public string getCurrentGPUTemperature() {
                // Uses the same fill, copy and free sequence on a 256-byte buffer.
                IntPtr currentGPUTemperature = Marshal.AllocHGlobal(256);
                getCurrentGPUTemperature(currentGPUTemperature);
                var ret = Marshal.PtrToStringAnsi(currentGPUTemperature);
                Marshal.FreeHGlobal(currentGPUTemperature);
                return ret;
            }

            public int deviceCount() {
                return getDeviceCount();
            }

            /// <summary>
            /// The first call after a successful constructor calls destroy; every later call only
            /// sets finalized again. GC.SuppressFinalize is not called, so the finalizer still runs
            /// later but finds finalized already true.
            /// </summary>
            public void Dispose() {
                if (!finalized && initialized) destroy();
                finalized = true;
            }
        }

        /// <summary>
        /// Wraps DUMMY_GPU_INFO.dll and is used for any vendor the factory does not map. It keeps
        /// the same initialize, buffer and dispose rules as NvidiaGPUInfo.
        /// </summary>
        private class DummyGPUInfo : IGPUInfo {
            [DllImport("DUMMY_GPU_INFO.dll", EntryPoint = "initialize")]
            private static extern int initialize();

            [DllImport("DUMMY_GPU_INFO.dll", EntryPoint = "destroy")]
            private static extern void destroy();

            [DllImport("DUMMY_GPU_INFO.dll", EntryPoint = "updateStats")]
            private static extern void updateStats();

            [DllImport("DUMMY_GPU_INFO.dll", EntryPoint = "getDriverVersion")]
            private static extern int getDriverVersion(IntPtr ansiStr);

            [DllImport("DUMMY_GPU_INFO.dll", EntryPoint = "getMemoryDedicated")]
            private static extern int getMemoryDedicated(IntPtr ansiStr);

            [DllImport("DUMMY_GPU_INFO.dll", EntryPoint = "getMemoryAvailable")]
            private static extern int getMemoryAvailable(IntPtr ansiStr);

            [DllImport("DUMMY_GPU_INFO.dll", EntryPoint = "getCurrentGPUTemperature")]
            private static extern int getCurrentGPUTemperature(IntPtr ansiStr);

            [DllImport("DUMMY_GPU_INFO.dll", EntryPoint = "getDeviceCount")]
            private static extern int getDeviceCount();

            [DllImport("DUMMY_GPU_INFO.dll", EntryPoint = "getDeviceName")]
            private static extern IntPtr getDeviceName();

            [DllImport("DUMMY_GPU_INFO.dll", EntryPoint = "getStatusCodeMessage")]
            private static extern IntPtr getStatusCodeMessage(int code);

            private bool finalized = false;
            private bool initialized = false;

            public DummyGPUInfo() {
                // A non-zero status throws with the library's message and leaves initialized
                // false.
                int code = initialize();
                if (code != 0) {
                    throw new GPUException(getErrorMessage(code));
                }
                initialized = true;
            }

            /// <summary>
            /// Calls Dispose only if Dispose has not already run.
            /// </summary>
            ~DummyGPUInfo() {
                if (!finalized) Dispose();
            }

            public void update() {
                updateStats();
            }

            public string getErrorMessage(int code) {
                return Marshal.PtrToStringAnsi(getStatusCodeMessage(code));
            }

            public string getDriverVersion() {
                // Caller-owned 256-byte buffer: the library fills it with ANSI text, the text is
                // copied, then the buffer is freed.
                IntPtr driverVersion = Marshal.AllocHGlobal(256);
                getDriverVersion(driverVersion);
                var ret = Marshal.PtrToStringAnsi(driverVersion);
                Marshal.FreeHGlobal(driverVersion);
                return ret;
            }

            public string getMemoryDedicated() {
                IntPtr memoryDedicated = Marshal.AllocHGlobal(256);
                getMemoryDedicated(memoryDedicated);
                var ret = Marshal.PtrToStringAnsi(memoryDedicated);
                Marshal.FreeHGlobal(memoryDedicated);
                return ret;
            }

            public string getMemoryAvailable() {
                IntPtr memoryAvailable = Marshal.AllocHGlobal(256);
                getMemoryAvailable(memoryAvailable);
                var ret = Marshal.PtrToStringAnsi(memoryAvailable);
                Marshal.FreeHGlobal(memoryAvailable);
                return ret;
            }

            public string getCurrentGPUTemperature() {
                IntPtr currentGPUTemperature = Marshal.AllocHGlobal(256);
                getCurrentGPUTemperature(currentGPUTemperature);
                var ret = Marshal.PtrToStringAnsi(currentGPUTemperature);
                Marshal.FreeHGlobal(currentGPUTemperature);
                return ret;
            }

            public int deviceCount() {
                return getDeviceCount();
            }

            public string getCurrentDeviceName() {
                // The library owns the returned name pointer; it is read but not freed.
                return Marshal.PtrToStringAnsi(getDeviceName());
            }

            /// <summary>
            /// Calls destroy once after a successful constructor; later calls and the finalizer
            /// skip it.
            /// </summary>
            public void Dispose() {
                if (!finalized && initialized) destroy();
                finalized = true;
            }
        }

        /// <summary>
        /// Wraps AMD_GPU_INFO.dll with the same lifecycle. Several of its buffer-filling entry
        /// points are declared as returning nothing rather than an int, and the managed getters
        /// read only the buffer in either case.
        /// </summary>
        private class AMDGPUInfo : IGPUInfo {
            [DllImport("AMD_GPU_INFO.dll", EntryPoint = "initialize")]
            private static extern int initialize();

            [DllImport("AMD_GPU_INFO.dll", EntryPoint = "destroy")]
            private static extern void destroy();

            [DllImport("AMD_GPU_INFO.dll", EntryPoint = "updateStats")]
            private static extern void updateStats();

            [DllImport("AMD_GPU_INFO.dll", EntryPoint = "getDriverVersion")]
            private static extern void getDriverVersion(IntPtr ansiStr);

            [DllImport("AMD_GPU_INFO.dll", EntryPoint = "getMemoryDedicated")]
            private static extern int getMemoryDedicated(IntPtr ansiStr);

            [DllImport("AMD_GPU_INFO.dll", EntryPoint = "getMemoryAvailable")]
            private static extern void getMemoryAvailable(IntPtr ansiStr);

            [DllImport("AMD_GPU_INFO.dll", EntryPoint = "getCurrentGPUTemperature")]
            private static extern void getCurrentGPUTemperature(IntPtr ansiStr);

            [DllImport("AMD_GPU_INFO.dll", EntryPoint = "getDeviceName")]
            private static extern IntPtr getDeviceName();

            [DllImport("AMD_GPU_INFO.dll", EntryPoint = "getDeviceCount")]
            private static extern int getDeviceCount();

            [DllImport("AMD_GPU_INFO.dll", EntryPoint = "getStatusCodeMessage")]
            private static extern IntPtr getStatusCodeMessage(int code);

            private bool finalized = false;
            private bool initialized = false;

            public AMDGPUInfo() {
                // A non-zero status throws before either flag is set, so initialized stays false
                // and Dispose will not call destroy.
                int code = initialize();

                if (code != 0) {
                    throw new GPUException(getErrorMessage(code));
                }
                initialized = true;
                finalized = false;
            }

            /// <summary>
            /// Checks initialized as well as finalized before calling Dispose, then marks the
            /// instance finalized. Dispose applies the same guards, so destroy runs at most once.
            /// </summary>
            ~AMDGPUInfo() {
                if (!finalized && initialized) {
                    Dispose();
                }
                finalized = true;
            }

            public void update() {
                updateStats();
            }

            public string getErrorMessage(int code) {
                return Marshal.PtrToStringAnsi(getStatusCodeMessage(code));
            }

            public string getDriverVersion() {
                // Caller-owned 256-byte buffer: filled by the library as ANSI text, copied into a
                // managed string, then freed.
                IntPtr driverVersion = Marshal.AllocHGlobal(256);
                getDriverVersion(driverVersion);
                var ret = Marshal.PtrToStringAnsi(driverVersion);
                Marshal.FreeHGlobal(driverVersion);
                return ret;
            }

            public string getMemoryDedicated() {
                IntPtr memoryDedicated = Marshal.AllocHGlobal(256);
                getMemoryDedicated(memoryDedicated);
                var ret = Marshal.PtrToStringAnsi(memoryDedicated);
                Marshal.FreeHGlobal(memoryDedicated);
                return ret;
            }

            public string getMemoryAvailable() {
                IntPtr memoryAvailable = Marshal.AllocHGlobal(256);
                getMemoryAvailable(memoryAvailable);
                var ret = Marshal.PtrToStringAnsi(memoryAvailable);
                Marshal.FreeHGlobal(memoryAvailable);
                return ret;
            }

            public string getCurrentGPUTemperature() {
                IntPtr currentGPUTemperature = Marshal.AllocHGlobal(256);
                getCurrentGPUTemperature(currentGPUTemperature);
                var ret = Marshal.PtrToStringAnsi(currentGPUTemperature);
                Marshal.FreeHGlobal(currentGPUTemperature);
                return ret;
            }

            public string getCurrentDeviceName() {
                // The library owns the returned pointer; it is only read here.
                return Marshal.PtrToStringAnsi(getDeviceName());
            }

            public int deviceCount() {
                return getDeviceCount();
            }

            /// <summary>
            /// Skips destroy if initialize failed or destroy already ran.
            /// </summary>
            public void Dispose() {
                if (!finalized && initialized) destroy();
                finalized = true;
            }
        }
    }
}
