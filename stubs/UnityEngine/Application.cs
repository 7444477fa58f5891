// Stand-in for Unity's UnityEngine.Application: the player's paths (folders under one data folder, the persistent data in a per-user folder), identity, log events and quit.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceivedThreaded;

        public static event Action quitting;

        // The data folder: the environment variable UNITY_DATA_DIR, or a folder under the system's temp folder.
        internal static string DataRoot
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("UNITY_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Path.GetTempPath(), "unity-player");
                return dir;
            }
        }

        // What the player writes, outside the install as in Unity: the environment variable
        // UNITY_PERSISTENT_DATA_DIR, or unity3d/<productName> under the user's application data folder.
        static string PersistentRoot
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_DIR");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", productName);
                return dir;
            }
        }

        static string Folder(params string[] parts)
        {
            return Created(Path.Combine(DataRoot, Path.Combine(parts)));
        }

        static string Created(string dir)
        {
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string dataPath => Folder("Data");

        public static string streamingAssetsPath => Folder("Data", "StreamingAssets");

        public static string persistentDataPath => Created(PersistentRoot);

        public static bool isEditor => false;

        public static bool isPlaying => true;

        public static RuntimePlatform platform =>
            Environment.OSVersion.Platform == PlatformID.Win32NT ? RuntimePlatform.WindowsPlayer : RuntimePlatform.LinuxPlayer;

        public static string version => "1.0";

        public static string productName => "Player";

        public static string identifier => "com.company.player";

        public static string unityVersion => "2020.3.0f1";

        public static int targetFrameRate { get; set; } = -1;

        // There are no scenes to load.
        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            return false;
        }

        // The player quits at the end of the current frame.
        public static void Quit()
        {
            PlayerLoopDriver.RequestQuit();
        }

        internal static void RaiseQuitting()
        {
            quitting?.Invoke();
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }
    }
}
