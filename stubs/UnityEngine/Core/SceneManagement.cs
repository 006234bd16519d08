// Stand-in for UnityEngine.SceneManagement (Unity engine core): SceneManager, Scene, LoadSceneMode. A loaded scene is blank: one root object named after it; each load is logged.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    // the engine-side data of one scene
    internal sealed class SceneData
    {
        static int s_NextHandle = 1;
        internal readonly int handle = s_NextHandle++;
        internal string name, path;
        internal int buildIndex = -1;
        internal bool isLoaded;
        internal bool isStartup;   // the implicit scene that holds objects made before the first scene loads

        internal List<GameObject> Roots() =>
            GameObject.AllSceneObjects().Where(g => g.sceneData == this && g.transform.parent == null).OrderBy(g => g.m_RootOrder).ToList();
        internal int RootIndexOf(GameObject go) => Roots().IndexOf(go);
        internal void SetRootIndex(GameObject go, int index)
        {
            var roots = Roots();
            roots.Remove(go);
            roots.Insert(Math.Max(0, Math.Min(index, roots.Count)), go);
            long baseOrder = GameObject.NextRootOrder(roots.Count);
            for (int i = 0; i < roots.Count; i++) roots[i].m_RootOrder = baseOrder + i;
        }
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        internal SceneData Data => SceneManager.FindData(m_Handle);

        public string name { get => Data?.name; set { var d = Data; if (d != null) d.name = value; } }
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data?.isLoaded ?? false;
        public int rootCount => Data?.Roots().Count ?? 0;
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects() => Data?.Roots().ToArray() ?? new GameObject[0];

        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public override string ToString() => name ?? "";
    }

    public static class SceneManager
    {
        static readonly List<SceneData> s_Loaded = new List<SceneData>();     // in load order
        static readonly Dictionary<int, SceneData> s_ByHandle = new Dictionary<int, SceneData>();
        static SceneData s_Active;
        static SceneData s_DontDestroy;
        internal static int s_LoadingCount;
        internal static List<string> s_BuildScenes = new List<string>();
        static readonly List<Action> s_Pending = new List<Action>();       // LoadScene calls, done at the start of the next frame

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        internal static SceneData FindData(int handle) => s_ByHandle.TryGetValue(handle, out var d) ? d : null;

        internal static SceneData ActiveSceneData
        {
            get
            {
                if (s_Active == null)
                {
                    s_Active = NewScene("", -1);
                    s_Active.isStartup = true;
                }
                return s_Active;
            }
        }
        internal static SceneData DontDestroySceneData
        {
            get
            {
                if (s_DontDestroy == null)
                {
                    s_DontDestroy = new SceneData { name = "DontDestroyOnLoad", path = "", isLoaded = true };
                    s_ByHandle[s_DontDestroy.handle] = s_DontDestroy;
                }
                return s_DontDestroy;
            }
        }

        static SceneData NewScene(string name, int buildIndex)
        {
            var d = new SceneData { name = name, buildIndex = buildIndex, isLoaded = true, path = string.IsNullOrEmpty(name) ? "" : "Assets/Scenes/" + name + ".unity" };
            s_ByHandle[d.handle] = d;
            s_Loaded.Add(d);
            return d;
        }

        internal static void Reset()
        {
            s_Loaded.Clear(); s_ByHandle.Clear(); s_Active = null; s_DontDestroy = null; s_LoadingCount = 0; s_Pending.Clear();
        }

        public static int sceneCount => s_Loaded.Count;

        public static Scene GetActiveScene() => new Scene(ActiveSceneData.handle);
        public static bool SetActiveScene(Scene scene)
        {
            var d = scene.Data;
            if (d == null || !d.isLoaded || d == s_DontDestroy) throw new ArgumentException("SceneManager.SetActiveScene failed; scene is not loaded and therefore cannot be set active");
            if (d == s_Active) return true;
            var old = s_Active != null ? new Scene(s_Active.handle) : default;
            s_Active = d;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= s_Loaded.Count) throw new ArgumentException("The scene index must be between 0 and the number of scenes - 1");
            return new Scene(s_Loaded[index].handle);
        }
        public static Scene GetSceneByName(string name)
        {
            var d = s_Loaded.FirstOrDefault(s => string.Equals(s.name, name, StringComparison.OrdinalIgnoreCase) || s.path == name);
            return d != null ? new Scene(d.handle) : default;
        }
        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            var d = s_Loaded.FirstOrDefault(s => s.buildIndex == buildIndex && buildIndex >= 0);
            return d != null ? new Scene(d.handle) : default;
        }

        static int IndexOf(string name)
        {
            for (int i = 0; i < s_BuildScenes.Count; i++)
                if (string.Equals(s_BuildScenes[i], name, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }
        static string CleanName(string name)
        {
            string n = name.Replace('\\', '/');
            int slash = n.LastIndexOf('/');
            if (slash >= 0) n = n.Substring(slash + 1);
            if (n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) n = n.Substring(0, n.Length - 6);
            return n;
        }

        // ---------------- loading ----------------
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (string.IsNullOrEmpty(sceneName)) { Debug.LogError("Cannot load scene: Invalid scene name (empty string) and invalid build index -1"); return; }
            s_LoadingCount++;
            s_Pending.Add(() => { s_LoadingCount--; LoadNow(sceneName, mode); });
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (string.IsNullOrEmpty(sceneName)) { Debug.LogError("Cannot load scene: Invalid scene name (empty string) and invalid build index -1"); return null; }
            var op = new AsyncOperation { m_IsSceneLoad = true };
            s_LoadingCount++;
            op.m_OnFinish = () => { s_LoadingCount--; LoadNow(sceneName, mode); };
            op.Schedule(2);
            return op;
        }

        internal static void RunPending()
        {
            var list = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var a in list) a();
        }

        // loads a (blank) scene now: Single mode first unloads the other scenes (but not DontDestroyOnLoad)
        internal static Scene LoadNow(string sceneName, LoadSceneMode mode)
        {
            string name = CleanName(sceneName);
            List<GameObject> carried = null;
            if (mode == LoadSceneMode.Single)
            {
                foreach (var d in s_Loaded.ToArray())
                {
                    if (d.isStartup) { carried = d.Roots(); RemoveScene(d, false); continue; }
                    UnloadNow(d);
                }
            }
            // A name that is not in s_BuildScenes still loads here, as a blank scene with build
            // index -1, whereas Unity logs that the scene is not in the build settings and loads
            // nothing.
            var data = NewScene(name, IndexOf(name));
            var root = new GameObject(name, data, new Type[0]);
            if (carried != null) foreach (var go in carried) go.PlaceInScene(data);
            if (mode == LoadSceneMode.Single || s_Active == null || !s_Active.isLoaded)
            {
                var old = s_Active != null ? new Scene(s_Active.handle) : default;
                s_Active = data;
                Time.s_LevelLoadTime = Time.s_Time;
                activeSceneChanged?.Invoke(old, new Scene(data.handle));
            }
            var scene = new Scene(data.handle);
            Debug.Log($"[SceneManager] Loaded scene {name} ({mode})");
            try { sceneLoaded?.Invoke(scene, mode); } catch (Exception e) { Debug.LogException(e); }
            return scene;
        }

        static void RemoveScene(SceneData d, bool raise)
        {
            d.isLoaded = false;
            s_Loaded.Remove(d);
            if (s_Active == d) s_Active = s_Loaded.FirstOrDefault();
            if (raise) { try { sceneUnloaded?.Invoke(new Scene(d.handle)); } catch (Exception e) { Debug.LogException(e); } }
        }

        static void UnloadNow(SceneData d)
        {
            foreach (var go in d.Roots()) Object.DestroyNow(go);
            RemoveScene(d, true);
        }

        public static Scene CreateScene(string sceneName)
        {
            if (s_Loaded.Any(s => s.name == sceneName)) throw new ArgumentException($"A scene with the name '{sceneName}' already exists.");
            var d = NewScene(sceneName, -1);
            d.path = "";
            return new Scene(d.handle);
        }

        [Obsolete] public static bool UnloadScene(int sceneBuildIndex) => UnloadSync(GetSceneByBuildIndex(sceneBuildIndex).Data);
        [Obsolete] public static bool UnloadScene(string sceneName) => UnloadSync(GetSceneByName(sceneName).Data);
        static bool UnloadSync(SceneData d)
        {
            if (d == null || !d.isLoaded || d == s_DontDestroy) return false;
            if (s_Loaded.Count <= 1) { Debug.LogWarning("Unloading the last loaded scene is not supported."); return false; }
            UnloadNow(d);
            return true;
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadAsync(GetSceneByName(sceneName).Data);
        static AsyncOperation UnloadAsync(SceneData d)
        {
            if (d == null || !d.isLoaded || d == s_DontDestroy || s_Loaded.Count <= 1)
            {
                if (d == null || !d.isLoaded) Debug.LogError("Scene to unload is invalid");
                return null;
            }
            var op = new AsyncOperation();
            op.m_OnFinish = () => { if (d.isLoaded && s_Loaded.Count > 1) UnloadNow(d); };
            op.Schedule(1);
            return op;
        }

        public static void MergeScenes(Scene sourceScene, Scene destinationScene)
        {
            var src = sourceScene.Data; var dst = destinationScene.Data;
            if (src == null || dst == null || !src.isLoaded || !dst.isLoaded) throw new ArgumentException("MergeScenes: both scenes must be valid and loaded.");
            if (src == dst) return;
            foreach (var go in src.Roots()) go.PlaceInScene(dst);
            RemoveScene(src, true);
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            var d = scene.Data;
            if (go == null) throw new ArgumentException("gameObject is null");
            if (d == null || !d.isLoaded) throw new ArgumentException("scene is not valid or not loaded");
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            go.PlaceInScene(d);
        }
    }
}
