// Stand-in for UnityEngine.Application (Unity engine core): data/persistent paths, platform facts, Quit flag, log callbacks, old LoadLevel forms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20,
        PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32
    }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish,
        Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
    }

    public static class Application
    {
        internal static string s_DataPath = Path.GetFullPath("data");
        internal static string s_PersistentDataPath;
        internal static bool s_QuitRequested;
        static readonly Dictionary<LogType, StackTraceLogType> s_StackTrace = new Dictionary<LogType, StackTraceLogType>();

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event Action quitting;

        [ThreadStatic] static bool t_InLog;
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (t_InLog) return;   // a handler that logs does not recurse
            t_InLog = true;
            try
            {
                try { logMessageReceivedThreaded?.Invoke(condition, stackTrace, type); } catch (Exception e) { Console.Out.WriteLine("Exception in log handler: " + e.Message); }
                try { logMessageReceived?.Invoke(condition, stackTrace, type); } catch (Exception e) { Console.Out.WriteLine("Exception in log handler: " + e.Message); }
            }
            finally { t_InLog = false; }
        }

        public static string dataPath => s_DataPath;
        public static string streamingAssetsPath => Path.Combine(s_DataPath, "StreamingAssets");
        /// <summary>
        /// On every platform this stub uses the UNITY_PERSISTENT_DATA_PATH variable, or else
        /// XDG_DATA_HOME (falling back to ~/.local/share) joined with the company and product
        /// names. Unity instead picks a platform-specific folder.
        /// </summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    string env = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(env))
                    {
                        string home = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
                        if (string.IsNullOrEmpty(home)) home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
                        env = Path.Combine(home, companyName, productName);
                    }
                    s_PersistentDataPath = env;
                }
                try { Directory.CreateDirectory(s_PersistentDataPath); } catch (Exception) { }
                return s_PersistentDataPath;
            }
        }

        public static RuntimePlatform platform => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string productName { get; internal set; } = "Battle Chasers Nightwar";
        public static string companyName { get; internal set; } = "Airship Syndicate";
        public static SystemLanguage systemLanguage { get; internal set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;

        /// <summary>
        /// Only sets the flag that EngineLoop.QuitRequested reports, so the process runs on until
        /// the host loop checks it. Unity's Quit ends the player.
        /// </summary>
        public static void Quit() { s_QuitRequested = true; }
        /// <summary>
        /// Logs the address instead of opening it, unlike Unity, which passes it to the system's
        /// browser or URL handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { s_StackTrace[logType] = stackTraceType; }
        public static StackTraceLogType GetStackTraceLogType(LogType logType) => s_StackTrace.TryGetValue(logType, out var t) ? t : StackTraceLogType.ScriptOnly;

        [Obsolete]
        public static void CaptureScreenshot(string filename, int superSize)
        {
            try
            {
                string p = Path.IsPathRooted(filename) ? filename : Path.Combine(persistentDataPath, filename);
                string dir = Path.GetDirectoryName(p);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                // Writes an empty file at the path and ignores superSize, whereas Unity saves a
                // PNG image of the screen.
                File.WriteAllBytes(p, new byte[0]);
            }
            catch (Exception e) { Debug.LogWarning("CaptureScreenshot failed: " + e.Message); }
        }

        // ---------------- old level API (Unity 4/5) -> SceneManager ----------------

        internal static void RaiseQuitting() { quitting?.Invoke(); }
    }
}
