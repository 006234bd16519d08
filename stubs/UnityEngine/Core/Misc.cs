// Stand-in for small Unity engine-core modules: UnityEngine.Assertions, UnityEngine.Profiling, UnityEngine.Analytics, UnityEngine.Networking and WWW (no network here: requests report an error).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string m_Url;
        public WWW(string url) { m_Url = url; }
        public string error => "Cannot resolve destination host: no network connection";
        public string text => "";
        public override bool keepWaiting => false;
        public void Dispose() { }
    }
}

namespace UnityEngine.Assertions
{
    // The game only imports this namespace; none of its types are used.
    internal static class AssertionsNamespace { }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        // no native memory here: an estimate from what the stand-in object holds
        public static long GetRuntimeMemorySize(Object o) => o == null ? 0 : (o is TextAsset t ? t.bytes.LongLength : 0) + 64;
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2, TooManyItems = 3, SizeLimitReached = 4, TooManyRequests = 5, InvalidData = 6, UnsupportedPlatform = 7 }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) => AnalyticsResult.Ok;
    }
}

namespace UnityEngine.Networking
{
    // The game only imports this namespace; none of its types are used.
    internal static class NetworkingNamespace { }
}
