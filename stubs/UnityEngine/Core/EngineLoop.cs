// Stand-in for the Unity player loop (Unity engine core): the frame order (Start, FixedUpdate, Update, coroutines, Invoke, LateUpdate, end of frame, destroys, async operations) for a console player.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>
        /// Frame() passes this fixed amount as each frame's unscaled time instead of measuring real
        /// elapsed time, as Unity does.
        /// </summary>
        public const float FrameTime = 1f / 30f;

        static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        static readonly List<MonoBehaviour> s_Invokers = new List<MonoBehaviour>();
        static readonly List<(Object obj, float due)> s_Destroy = new List<(Object, float)>();
        static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();

        public static bool QuitRequested => Application.s_QuitRequested;

        // sets the data folder (Application.dataPath) and, optionally, the writable folder (Application.persistentDataPath)
        public static void Init(string dataPath, string persistentDataPath = null)
        {
            Application.s_DataPath = Path.GetFullPath(dataPath);
            if (persistentDataPath != null) { Application.s_PersistentDataPath = Path.GetFullPath(persistentDataPath); Directory.CreateDirectory(Application.s_PersistentDataPath); }
            PlayerPrefs.Reload();
        }

        // loads a scene at once (the player's first scene)
        public static Scene OpenScene(string name, LoadSceneMode mode = LoadSceneMode.Single) => SceneManager.LoadNow(name, mode);

        public static void RunRuntimeInitializeMethods(Assembly asm, RuntimeInitializeLoadType when)
        {
            Type[] types;
            try { types = asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var t in types)
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (a == null || a.loadType != when || m.GetParameters().Length != 0 || m.ContainsGenericParameters) continue;
                    try { m.Invoke(null, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                }
        }

        internal static void Register(Behaviour b) { if (!s_Behaviours.Contains(b)) s_Behaviours.Add(b); }
        internal static void RegisterOperation(AsyncOperation op) { if (!s_Operations.Contains(op)) s_Operations.Add(op); }
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (s_Destroy.Any(d => ReferenceEquals(d.obj, obj) && d.due <= Time.time + delay)) return;
            s_Destroy.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        static void Send(string message, bool needStart)
        {
            foreach (var b in s_Behaviours.ToArray())
            {
                if (!Object.IsAlive(b)) continue;
                if (!b.isActiveAndEnabled) continue;
                if (!b.m_Started) { if (!needStart) continue; RunStart(b); if (!b.isActiveAndEnabled) continue; }
                LifeCycle.Send(b, message);
            }
        }
        static void RunStart(Behaviour b)
        {
            b.m_Started = true;
            LifeCycle.Send(b, "Start");
        }
        static void RunPendingStarts()
        {
            foreach (var b in s_Behaviours.ToArray())
                if (Object.IsAlive(b) && !b.m_Started && b.isActiveAndEnabled) RunStart(b);
        }

        // one frame of the player loop
        public static void Frame() => Frame(FrameTime);
        public static void Frame(float unscaledDelta)
        {
            SceneManager.RunPending();
            Time.Advance(unscaledDelta);
            RunPendingStarts();

            // fixed steps (as many as the scaled clock needs)
            int steps = 0;
            // At most 10 fixed steps run per frame, and any remaining backlog is dropped by moving
            // the fixed clock up to the current time. For example, with a 0.02 fixed step and a
            // 0.5 s jump, 25 steps are due but only 10 run. Unity limits this catch-up through
            // Time.maximumDeltaTime instead.
            while (Time.s_FixedTime + Time.s_FixedDeltaTime <= Time.s_Time + 1e-5f && steps < 10)
            {
                Time.s_FixedTime += Time.s_FixedDeltaTime;
                Time.s_FixedStepCount++;
                Time.s_InFixedStep = true;
                try
                {
                    Send("FixedUpdate", true);
                    Scheduler.Run(Coroutine.Phase.FixedUpdate);
                }
                finally { Time.s_InFixedStep = false; }
                steps++;
            }
            if (steps == 10) Time.s_FixedTime = Time.s_Time;

            Send("Update", true);
            foreach (var mb in s_Invokers.ToArray())
                if (!mb.RunInvokes()) s_Invokers.Remove(mb);
            Scheduler.Run(Coroutine.Phase.Update);
            Send("LateUpdate", false);
            Scheduler.Run(Coroutine.Phase.EndOfFrame);

            // end of frame: destroys that are due, then async operations
            var due = s_Destroy.Where(d => d.due <= Time.time).ToList();
            s_Destroy.RemoveAll(d => d.due <= Time.time);
            foreach (var d in due) Object.DestroyNow(d.obj);
            foreach (var op in s_Operations.ToArray())
                if (op.Tick()) s_Operations.Remove(op);
            s_Behaviours.RemoveAll(b => !Object.IsAlive(b));
        }

        // sends OnApplicationQuit to every live behaviour and saves PlayerPrefs (call once when the player stops)
        public static void Shutdown()
        {
            Application.RaiseQuitting();
            foreach (var b in s_Behaviours.ToArray())
                if (Object.IsAlive(b)) LifeCycle.Send(b, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        // clears every object, scene, coroutine and timer (for tests)
        public static void Reset()
        {
            s_Behaviours.Clear(); s_Invokers.Clear(); s_Destroy.Clear(); s_Operations.Clear();
            Scheduler.Clear();
            foreach (var go in GameObject.AllSceneObjects().ToList()) { go.m_Destroyed = true; foreach (var c in go.m_Components) c.m_Destroyed = true; }
            GameObject.ClearRegistry();
            lock (ScriptableObject.s_Live) ScriptableObject.s_Live.Clear();
            SceneManager.Reset();
            Resources.ClearCache();
            AssetBundle.UnloadAllAssetBundles(false);
            Time.Reset();
            Application.s_QuitRequested = false;
        }
    }
}
