// Stand-in for UnityEngine.Time (a simulated clock advanced by EngineLoop) and UnityEngine.Debug (logs to stdout, raises Application.logMessageReceived).
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal static float s_Time, s_UnscaledTime, s_DeltaTime, s_UnscaledDeltaTime, s_FixedTime, s_SmoothDelta, s_LevelLoadTime, s_TimeScale = 1f;
        internal static int s_FrameCount, s_FixedStepCount;
        internal static bool s_InFixedStep;
        internal static float s_FixedDeltaTime = 0.02f, s_MaximumDeltaTime = 1f / 3f;

        public static float time => s_InFixedStep ? s_FixedTime : s_Time;
        public static float deltaTime => s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime;
        public static float unscaledTime => s_UnscaledTime;
        public static float unscaledDeltaTime => s_UnscaledDeltaTime;
        public static float fixedDeltaTime { get => s_FixedDeltaTime; set => s_FixedDeltaTime = Math.Max(0.0001f, value); }
        public static float timeScale
        {
            get => s_TimeScale;
            set { if (value < 0f || float.IsNaN(value)) Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); else s_TimeScale = Math.Min(100f, value); }
        }
        public static int frameCount => s_FrameCount;
        /// <summary>
        /// This returns the simulated unscaled clock, which only Advance moves forward. Unity
        /// instead reports real wall-clock time since startup, which keeps rising within a frame.
        /// </summary>
        public static float realtimeSinceStartup => s_UnscaledTime;

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = s_DeltaTime = s_UnscaledDeltaTime = s_FixedTime = s_SmoothDelta = s_LevelLoadTime = 0f;
            s_TimeScale = 1f; s_FixedDeltaTime = 0.02f; s_MaximumDeltaTime = 1f / 3f;
            s_FrameCount = 0; s_FixedStepCount = 0; s_InFixedStep = false;
        }
        internal static void Advance(float unscaledDelta)
        {
            s_UnscaledDeltaTime = unscaledDelta;
            s_UnscaledTime += unscaledDelta;
            float d = Math.Min(unscaledDelta, s_MaximumDeltaTime) * s_TimeScale;
            s_DeltaTime = d;
            s_Time += d;
            s_SmoothDelta = s_FrameCount == 0 ? d : s_SmoothDelta + (d - s_SmoothDelta) * 0.2f;
            s_FrameCount++;
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public enum StackTraceLogType { None = 0, ScriptOnly = 1, Full = 2 }

    public static class Debug
    {
        static readonly object s_Lock = new object();
        // UNITY_STUB_TRACE=1 also prints the stack trace of logged exceptions
        static readonly bool s_PrintTraces = Environment.GetEnvironmentVariable("UNITY_STUB_TRACE") == "1";
        /// <summary>
        /// This is always true in this stub, whereas Unity reports false in a non-development
        /// player build.
        /// </summary>
        public static bool isDebugBuild => true;

        // the one place every log line goes through
        internal static void Write(LogType type, string message, string stackTrace)
        {
            string line = type switch
            {
                LogType.Log => message,
                LogType.Warning => "Warning: " + message,
                LogType.Error => "Error: " + message,
                LogType.Assert => "Assertion failed: " + message,
                _ => "Exception: " + message,
            };
            lock (s_Lock)
            {
                Console.Out.WriteLine(line);
                if (s_PrintTraces && type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) Console.Out.WriteLine(stackTrace);
            }
            Application.RaiseLog(message, stackTrace ?? "", type);
        }
        static string Str(object o) => o == null ? "Null" : o.ToString();
        static string Trace() => Application.GetStackTraceLogType(LogType.Log) == StackTraceLogType.None ? "" : new StackTrace(2, false).ToString();

        public static void Log(object message) => Write(LogType.Log, Str(message), "");
        /// <summary>
        /// The context object is ignored here, while Unity uses it to pick the object that the
        /// console entry highlights.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, Str(message), "");
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), "");
        public static void LogWarning(object message) => Write(LogType.Warning, Str(message), "");
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), "");
        public static void LogWarningFormat(Object context, string format, params object[] args) => Write(LogType.Warning, string.Format(format, args), "");
        public static void LogError(object message) => Write(LogType.Error, Str(message), Trace());
        public static void LogError(object message, Object context) => Write(LogType.Error, Str(message), Trace());
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args), Trace());
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            if (exception == null) { Write(LogType.Exception, "NullReferenceException: exception is null", ""); return; }
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        /// <summary>
        /// These draw nothing in this stub, unlike Unity, which draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }
}
