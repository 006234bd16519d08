// Stand-in for Unity's AssetBundleManager sample (namespace AssetBundles) as the game modified it: AssetBundleManager, LoadedAssetBundle, Utility.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
    /// <summary>A bundle that is loaded, with how many loads refer to it.</summary>
    public class LoadedAssetBundle
    {
        public AssetBundle m_AssetBundle;
        public int m_ReferencedCount;

        public LoadedAssetBundle(AssetBundle assetBundle)
        {
            m_AssetBundle = assetBundle;
            m_ReferencedCount = 1;
        }
    }

    public static class Utility
    {
        public const string AssetBundlesOutputPath = "AssetBundles";

        /// <summary>The platform folder name the bundles are built for ("Windows", "OSX", "Linux", ...).</summary>
        public static string GetPlatformName()
        {
            string p = Application.platform.ToString();
            if (p.StartsWith("Windows", StringComparison.Ordinal)) return "Windows";
            if (p.StartsWith("OSX", StringComparison.Ordinal)) return "OSX";
            if (p.StartsWith("Linux", StringComparison.Ordinal)) return "Linux";
            if (p == "IPhonePlayer") return "iOS";
            if (p == "Android") return "Android";
            if (p == "WebGLPlayer") return "WebGL";
            if (p == "PS4") return "PS4";
            if (p == "XboxOne") return "XboxOne";
            if (p == "Switch") return "Switch";
            // Platforms not listed above give their enum name here, while the sample returns null
            // for a platform it does not map.
            return p;
        }
    }

    /// <summary>
    /// Loads asset bundles and assets from them. A bundle is a folder: &lt;source directory&gt;/&lt;bundle&gt;/&lt;asset&gt;.&lt;ext&gt;,
    /// the source directory being Application.dataPath + the relative path given to SetSourceAssetBundleDirectory, or
    /// Application.dataPath/AssetBundles when that folder does not exist. The manifest is the list of bundle folders; a
    /// bundle's dependencies (loaded with it) are listed in its optional "dependencies.txt". Loads finish in the manager's
    /// Update on a following frame; an asset of a bundle already loaded is there at once.
    /// </summary>
    public class AssetBundleManager : MonoBehaviour
    {
        public enum LogMode { All, JustErrors }
        public enum LogType { Info, Warning, Error }

        private static LogMode m_LogMode = LogMode.All;
        private static string m_BaseDownloadingURL = "";
        private static string[] m_ManifestBundles;
        private static bool m_SimulateAssetBundleInEditor;
        private static AssetBundleManager s_instance;

        private static AssetBundleManifest m_AssetBundleManifest;
        private static AssetBundle m_ManifestBundle;
        private static readonly Dictionary<string, string[]> m_Dependencies = new Dictionary<string, string[]>();
        private static readonly Dictionary<string, LoadedAssetBundle> m_LoadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
        private static readonly Dictionary<string, int> m_PendingLoads = new Dictionary<string, int>();
        public static Dictionary<string, string> m_DownloadingErrors = new Dictionary<string, string>();
        private static readonly List<AssetBundleLoadOperation> m_InProgressOperations = new List<AssetBundleLoadOperation>();

        public static string BaseDownloadingURL { get { return m_BaseDownloadingURL; } set { m_BaseDownloadingURL = value; } }

        /// <summary>Editor simulation mode; off here (bundles are read from their folders), but it can be set.</summary>
        public static bool SimulateAssetBundleInEditor
        {
            get { return m_SimulateAssetBundleInEditor; }
            set { m_SimulateAssetBundleInEditor = value; }
        }

        private static void Log(LogType logType, string text)
        {
            if (logType == LogType.Error) Debug.LogError("[AssetBundleManager] " + text);
            else if (logType == LogType.Warning) Debug.LogWarning("[AssetBundleManager] " + text);
            else if (m_LogMode == LogMode.All) Debug.Log("[AssetBundleManager] " + text);
        }

        public static void SetSourceAssetBundleDirectory(string relativePath) { BaseDownloadingURL = Application.dataPath + relativePath; }

        private static string SourceDirectory
        {
            get
            {
                string dir = m_BaseDownloadingURL;
                if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir)) return dir;
                return Path.Combine(Application.dataPath, Utility.AssetBundlesOutputPath);
            }
        }

        /// <summary>The folder of a bundle, or null if there is none.</summary>
        public static string GetAssetBundleDirectory(string assetBundleName)
        {
            if (string.IsNullOrEmpty(assetBundleName)) return null;
            string dir = Path.Combine(SourceDirectory, assetBundleName);
            return Directory.Exists(dir) ? dir : null;
        }

        private static void EnsureInstance()
        {
            if (s_instance != null) return;
            var go = new GameObject("AssetBundleManager", typeof(AssetBundleManager));
            DontDestroyOnLoad(go);
            s_instance = go.GetComponent<AssetBundleManager>();
        }

        /// <summary>A loaded bundle, or null (with the load error, if the load failed).</summary>
        public static LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName, out string error)
        {
            if (m_DownloadingErrors.TryGetValue(assetBundleName, out error)) return null;
            LoadedAssetBundle bundle;
            if (!m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle)) return null;
            string[] deps;
            if (!m_Dependencies.TryGetValue(assetBundleName, out deps)) return bundle;
            foreach (string dep in deps)
            {
                if (m_DownloadingErrors.TryGetValue(dep, out error)) return bundle;
                LoadedAssetBundle depBundle;
                if (!m_LoadedAssetBundles.TryGetValue(dep, out depBundle)) return null;
            }
            return bundle;
        }

        public static AssetBundleLoadManifestOperation Initialize() { return Initialize(Utility.GetPlatformName()); }

        /// <summary>Creates the manager object (kept across scenes) and reads the manifest (the list of bundle folders).</summary>
        public static AssetBundleLoadManifestOperation Initialize(string manifestAssetBundleName)
        {
            EnsureInstance();
            if (SimulateAssetBundleInEditor) return null;
            var op = new AssetBundleLoadManifestOperation(manifestAssetBundleName);
            m_InProgressOperations.Add(op);
            return op;
        }

        internal static void ReadManifest()
        {
            string root = SourceDirectory.TrimEnd('/', '\\');
            if (m_ManifestBundle != null) { m_ManifestBundle.Unload(false); m_ManifestBundle = null; }
            m_AssetBundleManifest = null;
            if (Directory.Exists(root))
            {
                // the manifest bundle "<root>/<root name>" stands for the folder of bundles
                m_ManifestBundle = AssetBundle.LoadFromFile(Path.Combine(root, Path.GetFileName(root)));
                if (m_ManifestBundle != null)
                    m_AssetBundleManifest = m_ManifestBundle.LoadAsset("AssetBundleManifest", typeof(AssetBundleManifest)) as AssetBundleManifest;
            }
            if (m_AssetBundleManifest != null) m_ManifestBundles = m_AssetBundleManifest.GetAllAssetBundles();
            else
            {
                var names = new List<string>();
                if (Directory.Exists(root))
                    foreach (string d in Directory.GetDirectories(root)) names.Add(Path.GetFileName(d));
                names.Sort(StringComparer.Ordinal);
                m_ManifestBundles = names.ToArray();
            }
        }

        /// <summary>Starts loading a bundle (or adds a reference to it if already loaded or loading).</summary>
        public static void LoadAssetBundle(string assetBundleName, bool isLoadingAssetBundleManifest = false)
        {
            Log(LogType.Info, "Loading Asset Bundle " + (isLoadingAssetBundleManifest ? "Manifest: " : ": ") + assetBundleName);
            EnsureInstance();
            LoadAssetBundleInternal(assetBundleName);
            if (!isLoadingAssetBundleManifest) LoadDependencies(assetBundleName);
        }

        private static void LoadAssetBundleInternal(string assetBundleName)
        {
            LoadedAssetBundle bundle;
            if (m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle)) { bundle.m_ReferencedCount++; return; }
            int n;
            if (m_PendingLoads.TryGetValue(assetBundleName, out n)) { m_PendingLoads[assetBundleName] = n + 1; return; }
            m_DownloadingErrors.Remove(assetBundleName);
            m_PendingLoads[assetBundleName] = 1;
        }

        private static void LoadDependencies(string assetBundleName)
        {
            if (m_AssetBundleManifest == null) return;
            string[] deps = m_AssetBundleManifest.GetAllDependencies(assetBundleName);
            if (deps.Length == 0) return;
            m_Dependencies[assetBundleName] = deps;
            foreach (string dep in deps) LoadAssetBundleInternal(dep);
        }

        private static LoadedAssetBundle LoadNow(string assetBundleName, int references)
        {
            string dir = GetAssetBundleDirectory(assetBundleName);
            AssetBundle ab = dir != null ? AssetBundle.LoadFromFile(dir) : null;
            if (ab == null)
            {
                string error = string.Format("Failed downloading bundle {0} from {1}: no such bundle folder",
                    assetBundleName, Path.Combine(SourceDirectory, assetBundleName));
                m_DownloadingErrors[assetBundleName] = error;
                Log(LogType.Warning, error);
                return null;
            }
            var loaded = new LoadedAssetBundle(ab) { m_ReferencedCount = references };
            m_LoadedAssetBundles[assetBundleName] = loaded;
            return loaded;
        }

        /// <summary>Drops one reference to a bundle; the last one unloads it.</summary>
        public static void UnloadAssetBundle(string assetBundleName)
        {
            UnloadAssetBundleInternal(assetBundleName);
            string[] deps;
            if (m_Dependencies.TryGetValue(assetBundleName, out deps))
            {
                foreach (string dep in deps) UnloadAssetBundleInternal(dep);
                m_Dependencies.Remove(assetBundleName);
            }
        }

        private static void UnloadAssetBundleInternal(string assetBundleName)
        {
            int n;
            if (m_PendingLoads.TryGetValue(assetBundleName, out n))
            {
                if (n <= 1) m_PendingLoads.Remove(assetBundleName); else m_PendingLoads[assetBundleName] = n - 1;
                return;
            }
            LoadedAssetBundle bundle;
            if (!m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle)) return;
            if (--bundle.m_ReferencedCount <= 0)
            {
                if (bundle.m_AssetBundle != null) bundle.m_AssetBundle.Unload(false);
                m_LoadedAssetBundles.Remove(assetBundleName);
                Log(LogType.Info, assetBundleName + " has been unloaded successfully");
            }
        }

        public static AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            Log(LogType.Info, "Loading " + assetName + " from " + assetBundleName + " bundle");
            LoadAssetBundle(assetBundleName);
            var op = new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, type);
            if (op.Update()) m_InProgressOperations.Add(op);
            return op;
        }

        /// <summary>Game addition: loads the bundle (if needed) and the asset at once. Null, with a warning, if either is missing.</summary>
        public static UnityEngine.Object LoadAssetSync(string assetBundleName, string assetName, Type type)
        {
            string error;
            LoadedAssetBundle bundle = GetLoadedAssetBundle(assetBundleName, out error);
            if (bundle == null)
            {
                int pending;
                m_PendingLoads.TryGetValue(assetBundleName, out pending);
                m_PendingLoads.Remove(assetBundleName);
                m_DownloadingErrors.Remove(assetBundleName);
                bundle = LoadNow(assetBundleName, Math.Max(1, pending));
                if (bundle == null) return null;
            }
            UnityEngine.Object asset = bundle.m_AssetBundle.LoadAsset(assetName, type);
            if (asset == null) Log(LogType.Warning, string.Format("There is no asset with name \"{0}\" in {1}", assetName, assetBundleName));
            return asset;
        }

        public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
        {
            Log(LogType.Info, "Loading " + levelName + " from " + assetBundleName + " bundle");
            EnsureInstance();
            bool hasFolder = GetAssetBundleDirectory(assetBundleName) != null;
            // A bundle with no folder is not requested here and the operation gets the flag
            // instead, while the sample always starts the bundle load.
            if (hasFolder) LoadAssetBundle(assetBundleName);
            var op = new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive, hasFolder);
            m_InProgressOperations.Add(op);
            return op;
        }

        /// <summary>Game addition: loads the bundle and lists the names of its assets (file names without extension).</summary>
        public static AssetBundleEnumerateAssetsOperation GetAssetsInAssetBundleAsync(string assetBundleName)
        {
            LoadAssetBundle(assetBundleName);
            var op = new AssetBundleEnumerateAssetsOperation(assetBundleName);
            m_InProgressOperations.Add(op);
            return op;
        }

        internal static string[] ListAssetNames(string assetBundleName)
        {
            string dir = GetAssetBundleDirectory(assetBundleName);
            var names = new List<string>();
            if (dir != null)
                foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    string name = Path.GetFileNameWithoutExtension(f);
                    if (Path.GetExtension(f) == ".meta" || names.Contains(name)) continue;
                    names.Add(name);
                }
            names.Sort(StringComparer.Ordinal);
            return names.ToArray();
        }

        /// <summary>Finishes pending bundle loads and advances the operations (called each frame by the manager's Update).</summary>
        public static void StandInUpdate()
        {
            if (m_PendingLoads.Count > 0)
            {
                // Every pending bundle is read from its local folder on this one frame, while the
                // sample downloads each bundle from BaseDownloadingURL and finishes it only when
                // its request is done, which can take several frames.
                var pending = new List<KeyValuePair<string, int>>(m_PendingLoads);
                m_PendingLoads.Clear();
                foreach (var kv in pending) LoadNow(kv.Key, kv.Value);
            }
            for (int i = 0; i < m_InProgressOperations.Count;)
            {
                if (!m_InProgressOperations[i].Update()) m_InProgressOperations.RemoveAt(i);
                else i++;
            }
        }

        /// <summary>Stand-in helper: unload every bundle and forget operations, errors and settings (for tests).</summary>
        public static void StandInReset()
        {
            foreach (var b in m_LoadedAssetBundles.Values) if (b.m_AssetBundle != null) b.m_AssetBundle.Unload(false);
            m_LoadedAssetBundles.Clear();
            m_PendingLoads.Clear();
            m_DownloadingErrors.Clear();
            m_InProgressOperations.Clear();
            m_ManifestBundles = null;
            m_Dependencies.Clear();
            if (m_ManifestBundle != null) m_ManifestBundle.Unload(false);
            m_ManifestBundle = null;
            m_AssetBundleManifest = null;
            m_BaseDownloadingURL = "";
            m_SimulateAssetBundleInEditor = false;
            if (s_instance != null) Destroy(s_instance.gameObject);
            s_instance = null;
        }

        void Update() { if (s_instance == this) StandInUpdate(); }

        void OnDestroy() { if (s_instance == this) s_instance = null; }
    }
}
