// Stand-in for UnityEngine.Application: the data folders (set by environment variables), quitting,
// the log callback and the player's settings.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { WindowsPlayer = 2, WindowsEditor = 7, Android = 11, LinuxPlayer = 13 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        // UNITY_PERSISTENT_DATA_PATH and UNITY_DATA_PATH name the folders; by default they lie under the user's home and the program
        public static string persistentDataPath => folder("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Adrorium"));
        static string folder(string variable, string fallback)
        {
            string p = Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(p)) p = fallback;
            Directory.CreateDirectory(p);
            return p.Replace('\\', '/');
        }

        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        // this machine has no internet
        public static NetworkReachability internetReachability => NetworkReachability.NotReachable;

        public static void Quit() { Engine.quitting = true; }
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        internal static void raiselog(string text, string stack, LogType type) => logMessageReceived?.Invoke(text, stack, type);
        internal static void resetlog() { logMessageReceived = null; }
    }
}

namespace UnityEngine
{
    // Stand-in for UnityEngine.Ping: this machine has no internet, so a ping sends nothing and never completes.
    public sealed class Ping
    {
        public Ping(string address) { ip = address; }
        public string ip { get; }
        public bool isDone => false;
    }
}
