// Stand-in for small Unity engine-core modules: UnityEngine.Assertions, UnityEngine.Profiling, UnityEngine.Analytics, UnityEngine.Networking and WWW (no network here: requests report an error).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string m_Url;
        public WWW(string url) { m_Url = url; }
        public string url => m_Url;
        public bool isDone => true;
        public float progress => 1f;
        public string error => "Cannot resolve destination host: no network connection";
        public string text => "";
        public byte[] bytes => new byte[0];
        public Dictionary<string, string> responseHeaders => new Dictionary<string, string>();
        public override bool keepWaiting => false;
        public void Dispose() { }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        public static bool raiseExceptions = true;
        static void Fail(string message, string user) => throw new AssertionException(message, user);
        public static void IsTrue(bool condition) { if (!condition) Fail("Value was False", null); }
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) { if (condition) Fail("Value was True", null); }
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull<T>(T value) where T : class => IsNull(value, null);
        public static void IsNull<T>(T value, string message) where T : class
        {
            bool isNull = value is Object o ? o == null : value == null;
            if (!isNull) Fail("Value was not Null", message);
        }
        public static void IsNotNull<T>(T value) where T : class => IsNotNull(value, null);
        public static void IsNotNull<T>(T value, string message) where T : class
        {
            bool isNull = value is Object o ? o == null : value == null;
            if (isNull) Fail("Value was Null", message);
        }
        public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);
        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!EqualityComparer<T>.Default.Equals(expected, actual)) Fail($"Values are not equal.\nExpected: {expected} == {actual}", message);
        }
        public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);
        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (EqualityComparer<T>.Default.Equals(expected, actual)) Fail($"Values are equal.\nExpected: {expected} != {actual}", message);
        }
        public static void AreApproximatelyEqual(float expected, float actual) => AreApproximatelyEqual(expected, actual, 0.00001f, null);
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance) => AreApproximatelyEqual(expected, actual, tolerance, null);
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance, string message)
        {
            if (Math.Abs(expected - actual) > tolerance) Fail($"Values are not close enough.\nExpected: {expected} == {actual}", message);
        }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }
        // no native memory here: an estimate from what the stand-in object holds
        public static long GetRuntimeMemorySize(Object o) => o == null ? 0 : (o is TextAsset t ? t.bytes.LongLength : 0) + 64;
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2, TooManyItems = 3, SizeLimitReached = 4, TooManyRequests = 5, InvalidData = 6, UnsupportedPlatform = 7 }

    public static class Analytics
    {
        public static bool enabled { get; set; } = true;
        public static AnalyticsResult CustomEvent(string customEventName) => AnalyticsResult.Ok;
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) => AnalyticsResult.Ok;
    }
}

namespace UnityEngine.Networking
{
    // no network here: every request finishes at once with a connection error
    public class UnityWebRequest : IDisposable
    {
        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public string url { get; set; }
        public string method { get; set; } = "GET";
        public bool isDone { get; private set; }
        public bool isNetworkError => isDone;
        public bool isHttpError => false;
        public string error => isDone ? "Cannot resolve destination host" : null;
        public long responseCode => 0;
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");
        public AsyncOperation SendWebRequest() { isDone = true; return AsyncOperation.Done(); }
        [Obsolete] public AsyncOperation Send() => SendWebRequest();
        public void Dispose() { }
    }
}
