// Stand-in for UnityEngine.Resources, TextAsset and AssetBundle (Unity engine core): assets read from <dataPath>/Resources and from bundle folders; engine content (prefabs, art) comes back as blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Serves Resources and AssetBundle loads from plain folders: a bundle is a directory, and text
    /// files in it become TextAssets read from disk. Other engine content comes back as blank
    /// objects, created on request and cached by path and type, so repeated loads return the same
    /// object while it is alive.
    /// </summary>
    public class TextAsset : Object
    {
        byte[] m_Bytes = new byte[0];
        string m_Text;
        public TextAsset() { }
        internal TextAsset(string name, byte[] bytes) { this.name = name; m_Bytes = bytes ?? new byte[0]; }

        public string text
        {
            get
            {
                if (m_Text == null)
                {
                    int start = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                    m_Text = Encoding.UTF8.GetString(m_Bytes, start, m_Bytes.Length - start);
                }
                return m_Text;
            }
        }
        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
    }

    // finds files in the data folder the way Unity finds assets: case-insensitively, with or without the extension
    internal static class AssetFiles
    {
        internal static readonly string[] TextExtensions = { ".txt", ".csv", ".bytes", ".json", ".xml", ".cfg", ".html", ".htm", ".yaml", ".yml", ".fnt", ".md", ".tsv", ".ini" };
        internal static bool IsText(string file) => TextExtensions.Contains(Path.GetExtension(file).ToLowerInvariant());

        // the directory under `root` matching the relative path (case-insensitive), or null
        internal static string FindDir(string root, string rel)
        {
            string cur = root;
            if (!Directory.Exists(cur)) return null;
            foreach (var part in rel.Replace('\\', '/').Split('/'))
            {
                if (part.Length == 0) continue;
                string next = Path.Combine(cur, part);
                if (!Directory.Exists(next))
                {
                    next = Directory.GetDirectories(cur).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                    if (next == null) return null;
                }
                cur = next;
            }
            return cur;
        }

        // files at `root/rel.*` (name match without extension, or exact name with extension)
        internal static IEnumerable<string> FindFiles(string root, string rel)
        {
            rel = rel.Replace('\\', '/').Trim('/');
            int slash = rel.LastIndexOf('/');
            string dir = slash >= 0 ? FindDir(root, rel.Substring(0, slash)) : (Directory.Exists(root) ? root : null);
            if (dir == null) return Enumerable.Empty<string>();
            string leaf = slash >= 0 ? rel.Substring(slash + 1) : rel;
            return Directory.GetFiles(dir).Where(f =>
                    string.Equals(Path.GetFileNameWithoutExtension(f), leaf, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(Path.GetFileName(f), leaf, StringComparison.OrdinalIgnoreCase))
                .Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                .OrderBy(f => IsText(f) ? 0 : 1).ThenBy(f => f, StringComparer.Ordinal);
        }

        internal static string LastSegment(string path)
        {
            path = path.Replace('\\', '/').TrimEnd('/');
            int i = path.LastIndexOf('/');
            string n = i >= 0 ? path.Substring(i + 1) : path;
            return n;
        }

        static Type EngineType(string n) => typeof(Object).Assembly.GetType("UnityEngine." + n);
        // the asset type a file of engine content stands for
        internal static Type TypeForFile(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".prefab": case ".fbx": case ".obj": return typeof(GameObject);
                case ".mat": return EngineType("Material");
                case ".png": case ".jpg": case ".jpeg": case ".tga": case ".psd": case ".tif": case ".exr": return EngineType("Texture2D");
                case ".anim": return EngineType("AnimationClip");
                case ".controller": case ".overridecontroller": return EngineType("RuntimeAnimatorController");
                case ".shader": return EngineType("Shader");
                case ".mesh": return EngineType("Mesh");
                case ".wav": case ".ogg": case ".mp3": return EngineType("AudioClip");
                case ".ttf": case ".otf": return EngineType("Font");
                case ".asset": return typeof(ScriptableObject);
                default: return IsText(file) ? typeof(TextAsset) : null;
            }
        }

        // a blank object standing for engine content of type `type`, named `name`
        internal static Object Placeholder(Type type, string name, Dictionary<string, GameObject> prefabs, string key)
        {
            if (type == null || type == typeof(Object)) type = typeof(GameObject);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                if (!prefabs.TryGetValue(key, out var go) || !Object.IsAlive(go)) { go = GameObject.CreateAsset(name); prefabs[key] = go; }
                if (type == typeof(GameObject)) return go;
                if (typeof(Transform).IsAssignableFrom(type)) return type.IsInstanceOfType(go.transform) ? go.transform : null;
                if (type.IsAbstract || type.IsInterface) return go.GetComponent(type);
                return go.GetComponent(type) ?? go.AddComponent(type);
            }
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
            Object o;
            if (typeof(ScriptableObject).IsAssignableFrom(type)) o = ScriptableObject.CreateInstance(type);
            else
            {
                try { o = (Object)Activator.CreateInstance(type, true); }
                catch (MissingMethodException) { o = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); }
                catch (System.Reflection.TargetInvocationException) { o = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type); }
            }
            if (o != null) o.name = name;
            return o;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
        static string Root => Path.Combine(Application.dataPath, "Resources");

        internal static void ClearCache() { s_Cache.Clear(); s_Prefabs.Clear(); }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            Type type = systemTypeInstance ?? typeof(Object);
            string norm = path.Replace('\\', '/').Trim('/').ToLowerInvariant();
            string key = norm + "|" + type.FullName;
            if (s_Cache.TryGetValue(key, out var cached) && Object.IsAlive(cached)) return cached;
            Object result = null;
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                string file = AssetFiles.FindFiles(Root, path).FirstOrDefault(AssetFiles.IsText);
                if (file != null) result = LoadText(file);
                else if (type == typeof(TextAsset)) return null;
            }
            if (result == null)
            {
                // Unity returns null when no asset exists at the path. Here any non-text type gets
                // a blank placeholder whether or not a file exists, and a load typed as Object
                // with no text file gives a placeholder GameObject.
                if (!type.IsAssignableFrom(typeof(TextAsset)) || type == typeof(Object))
                    result = AssetFiles.Placeholder(type, AssetFiles.LastSegment(path), s_Prefabs, norm);
            }
            if (result != null) s_Cache[key] = result;
            return result;
        }
        internal static TextAsset LoadText(string file) => new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            Type type = systemTypeInstance ?? typeof(Object);
            var result = new List<Object>();
            string dir = AssetFiles.FindDir(Root, path ?? "");
            IEnumerable<string> files = dir != null
                ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
                : AssetFiles.FindFiles(Root, path ?? "");
            foreach (var f in files)
            {
                if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                // Only text files are returned, so a LoadAll for textures, prefabs or other types
                // yields an empty array. Unity would load every asset of the requested type under
                // the folder.
                if (!AssetFiles.IsText(f) || !type.IsAssignableFrom(typeof(TextAsset))) continue;
                string rel = Path.GetRelativePath(Root, f).Replace('\\', '/');
                string norm = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length).ToLowerInvariant();
                string key = norm + "|" + typeof(TextAsset).FullName;
                if (!s_Cache.TryGetValue(key, out var o) || !Object.IsAlive(o)) { o = LoadText(f); s_Cache[key] = o; }
                result.Add(o);
            }
            return result.ToArray();
        }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var req = new ResourceRequest();
            req.m_OnFinish = () => req.m_Asset = Load(path, type);
            req.Schedule(1);
            return req;
        }

        public static Object[] FindObjectsOfTypeAll(Type type) => Object.AllLiveObjects().Where(type.IsInstanceOfType).ToArray();
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();

        public static AsyncOperation UnloadUnusedAssets()
        {
            // No assets are freed here; the returned operation only completes. Unity's
            // UnloadUnusedAssets releases assets that nothing references anymore.
            var op = new AsyncOperation();
            op.Schedule(1);
            return op;
        }
        public static void UnloadAsset(Object assetToUnload)
        {
            if (ReferenceEquals(assetToUnload, null)) return;
            if (assetToUnload is GameObject || assetToUnload is Component)
                throw new ArgumentException("UnloadAsset may only be used on individual assets and can not be used on GameObject's / Components or AssetBundles");
            foreach (var k in s_Cache.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList()) s_Cache.Remove(k);
        }
    }

    // ---------------- asset bundles: a bundle is a folder of asset files ----------------

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object m_Asset;
        internal Object[] m_All = new Object[0];
        internal AssetBundleRequest() { }
        public Object[] allAssets => m_All;
    }

    public class AssetBundleManifest : Object
    {
        internal string m_Root;
        internal string m_Self;
        internal AssetBundleManifest() { }
        public string[] GetAllAssetBundles() =>
            Directory.Exists(m_Root) ? Directory.GetDirectories(m_Root).Select(Path.GetFileName).Where(n => n != m_Self).OrderBy(n => n, StringComparer.Ordinal).ToArray() : new string[0];
        // dependencies are listed, one bundle a line, in an optional "<bundle>/dependencies.txt"
        public string[] GetDirectDependencies(string assetBundleName)
        {
            string f = Path.Combine(m_Root, assetBundleName ?? "", "dependencies.txt");
            return File.Exists(f) ? File.ReadAllLines(f).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray() : new string[0];
        }
        public string[] GetAllDependencies(string assetBundleName)
        {
            var seen = new List<string>();
            var stack = new Stack<string>(GetDirectDependencies(assetBundleName));
            while (stack.Count > 0)
            {
                var d = stack.Pop();
                if (seen.Contains(d) || d == assetBundleName) continue;
                seen.Add(d);
                foreach (var x in GetDirectDependencies(d)) stack.Push(x);
            }
            return seen.ToArray();
        }
    }

    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        readonly string m_Dir;
        readonly bool m_IsManifest;
        readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>();
        readonly Dictionary<string, GameObject> m_Prefabs = new Dictionary<string, GameObject>();

        AssetBundle(string dir, string name, bool manifest) { m_Dir = dir; this.name = name; m_IsManifest = manifest; }

        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0, 0);
        /// <summary>
        /// The crc and offset arguments are ignored. Unity checks the archive against a nonzero crc
        /// and reads from the given offset, whereas this path only has to name a directory, or the
        /// manifest name inside a folder of the same name.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string full = Path.GetFullPath(path);
            if (s_Loaded.Any(b => b.m_Dir == full))
            {
                Debug.LogError($"The AssetBundle '{path}' can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            string bundleName = Path.GetFileName(full.TrimEnd('/', '\\'));
            AssetBundle b = null;
            if (Directory.Exists(full)) b = new AssetBundle(full, bundleName, false);
            else
            {
                // the platform manifest bundle "<root>/<root name>" stands for the folder of bundles itself
                string parent = Path.GetDirectoryName(full);
                if (parent != null && Directory.Exists(parent) && string.Equals(Path.GetFileName(parent), bundleName, StringComparison.OrdinalIgnoreCase))
                    b = new AssetBundle(full, bundleName, true);
            }
            if (b == null) { Debug.LogError($"Unable to open archive file: {path}"); return null; }
            s_Loaded.Add(b);
            return b;
        }
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in s_Loaded.ToArray()) b.Unload(unloadAllObjects); }

        string[] Files() => m_IsManifest || !Directory.Exists(m_Dir) ? new string[0]
            : Directory.GetFiles(m_Dir, "*", SearchOption.AllDirectories)
                .Where(f => !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase) && Path.GetFileName(f) != "dependencies.txt")
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();
        string AssetPath(string file) => ("assets/" + name + "/" + Path.GetRelativePath(m_Dir, file).Replace('\\', '/')).ToLowerInvariant();

        string FindFile(string assetName)
        {
            if (string.IsNullOrEmpty(assetName)) return null;
            string n = assetName.Replace('\\', '/').ToLowerInvariant();
            foreach (var f in Files())
            {
                string ap = AssetPath(f);
                string rel = Path.GetRelativePath(m_Dir, f).Replace('\\', '/').ToLowerInvariant();
                string file = Path.GetFileName(f).ToLowerInvariant();
                string stem = Path.GetFileNameWithoutExtension(f).ToLowerInvariant();
                if (n == ap || n == rel || n == file || n == stem || ap.EndsWith("/" + n) || StripExt(ap).EndsWith("/" + n)) return f;
            }
            return null;
        }
        static string StripExt(string p) { string e = Path.GetExtension(p); return e.Length > 0 ? p.Substring(0, p.Length - e.Length) : p; }

        Object LoadCore(string assetName, Type type)
        {
            if (m_Destroyed) return null;
            type = type ?? typeof(Object);
            if (type == typeof(AssetBundleManifest) || (m_IsManifest && string.Equals(assetName, "AssetBundleManifest", StringComparison.OrdinalIgnoreCase)))
            {
                if (!m_IsManifest && !string.Equals(assetName, "AssetBundleManifest", StringComparison.OrdinalIgnoreCase)) return null;
                string key0 = "manifest";
                if (!m_Assets.TryGetValue(key0, out var man)) { man = new AssetBundleManifest { name = "AssetBundleManifest", m_Root = m_IsManifest ? Path.GetDirectoryName(m_Dir) : Path.GetDirectoryName(m_Dir), m_Self = m_IsManifest ? name : null }; m_Assets[key0] = man; }
                return man;
            }
            string f = FindFile(assetName);
            string stem = f != null ? Path.GetFileNameWithoutExtension(f) : AssetFiles.LastSegment(assetName);
            int dot = stem.LastIndexOf('.');
            if (f == null && dot > 0) stem = stem.Substring(0, dot);
            string key = (f ?? assetName).ToLowerInvariant() + "|" + type.FullName;
            if (m_Assets.TryGetValue(key, out var cached) && IsAlive(cached)) return cached;
            Object result = null;
            if (f != null && AssetFiles.IsText(f))
            {
                if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
                result = Resources.LoadText(f);
            }
            else
            {
                if (type == typeof(TextAsset)) return null;
                // Unity's LoadAsset returns null for a name the bundle doesn't contain. Here a
                // name with no matching file still gets a placeholder, a GameObject when the
                // requested type is Object, cached under that name.
                Type t = type == typeof(Object) ? (f != null ? AssetFiles.TypeForFile(f) ?? typeof(GameObject) : typeof(GameObject)) : type;
                result = AssetFiles.Placeholder(t, stem, m_Prefabs, (f ?? assetName).ToLowerInvariant());
            }
            if (result != null) m_Assets[key] = result;
            return result;
        }

        public Object LoadAsset(string name, Type type) => LoadCore(name, type);

        public Object[] LoadAllAssets(Type type)
        {
            var list = new List<Object>();
            foreach (var f in Files())
            {
                if (f.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) continue;
                Type ft = AssetFiles.TypeForFile(f);
                if (ft == null || !type.IsAssignableFrom(ft)) continue;
                var o = LoadCore(Path.GetRelativePath(m_Dir, f), type == typeof(Object) ? ft : type);
                if (o != null) list.Add(o);
            }
            return list.ToArray();
        }
        public AssetBundleRequest LoadAllAssetsAsync() => LoadAllAssetsAsync(typeof(Object));
        public AssetBundleRequest LoadAllAssetsAsync(Type type)
        {
            var req = new AssetBundleRequest();
            req.m_OnFinish = () => { req.m_All = LoadAllAssets(type); req.m_Asset = req.m_All.FirstOrDefault(); };
            req.Schedule(1);
            return req;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            s_Loaded.Remove(this);
            if (unloadAllLoadedObjects)
            {
                // Components are skipped here because their GameObject, recorded in m_Prefabs, is
                // destroyed on the next line.
                foreach (var o in m_Assets.Values) if (!(o is Component)) DestroyNow(o);
                foreach (var g in m_Prefabs.Values) DestroyNow(g);
            }
            m_Assets.Clear(); m_Prefabs.Clear();
            m_Destroyed = true;
        }
    }
}
