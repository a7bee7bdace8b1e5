// Stand-in for Unity's Application, RuntimePlatform and NetworkReachability. The platform, the network
// reachability and the persistent data folder come from UNITY_PLATFORM, UNITY_NETWORK and
// UNITY_PERSISTENT_DATA, and a run or a test may set them.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    public static class Application
    {
        private static string _persistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d", "launcher");

        /// <summary>
        /// Settable here; in Unity, platform and internetReachability are read-only.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = Setting("UNITY_PLATFORM",
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer);

        public static NetworkReachability internetReachability { get; set; } = Setting("UNITY_NETWORK", NetworkReachability.ReachableViaLocalAreaNetwork);

        public static bool isEditor
        {
            // Always false here, where Unity returns true inside the Editor.
            get { return false; }
        }

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
            set { _persistentDataPath = value; }
        }

        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static void Quit()
        {
            // Only prints and sets a flag here; Unity's Quit ends the player.
            Console.WriteLine("[quit]");
            Player.HasQuit = true;
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("[open url] " + url);
        }

        private static T Setting<T>(string variable, T fallback) where T : struct
        {
            T value;
            return Enum.TryParse(Environment.GetEnvironmentVariable(variable), out value) ? value : fallback;
        }
    }
}
