// Stand-in for UnityEngine.Object (Unity engine core): identity, Unity's null rule, Instantiate (deep copy), Destroy, DontDestroyOnLoad, FindObjectOfType(s).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public class Object
    {
        static int s_nextId = 0;
        internal int m_InstanceID;
        internal bool m_Destroyed;
        string m_Name = "";

        static readonly List<WeakReference<Object>> s_Tracked = new List<WeakReference<Object>>();

        public Object()
        {
            m_InstanceID = System.Threading.Interlocked.Decrement(ref s_nextId);
            lock (s_Tracked)
            {
                if (s_Tracked.Count > 4096 && (s_Tracked.Count & 4095) == 0) s_Tracked.RemoveAll(w => !w.TryGetTarget(out var o) || o.m_Destroyed);
                s_Tracked.Add(new WeakReference<Object>(this));
            }
        }

        // every object not yet destroyed or collected (Resources.FindObjectsOfTypeAll)
        internal static List<Object> AllLiveObjects()
        {
            var list = new List<Object>();
            lock (s_Tracked)
                foreach (var w in s_Tracked)
                    if (w.TryGetTarget(out var o) && !o.m_Destroyed) list.Add(o);
            return list;
        }

        public string name { get => GetNameInternal(); set => SetNameInternal(value); }
        internal virtual string GetNameInternal() => m_Name;
        internal virtual void SetNameInternal(string v) => m_Name = v ?? "";

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other)
        {
            var o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return CompareBaseObjects(this, o);
        }
        public override string ToString() => IsAlive(this) ? $"{name} ({GetType().FullName})" : "null";

        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;

        static bool CompareBaseObjects(Object a, Object b)
        {
            bool aNull = !IsAlive(a), bNull = !IsAlive(b);
            if (aNull && bNull) return true;
            if (aNull || bNull) return false;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);
        public static implicit operator bool(Object exists) => IsAlive(exists);

        // ---------------- Instantiate ----------------
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => InstantiateCore(original, null, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)InstantiateCore(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)InstantiateCore(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)InstantiateCore(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)InstantiateCore(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)InstantiateCore(original, parent, true, position, rotation);

        static Object InstantiateCore(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = ObjectCloner.CloneStandalone(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = ObjectCloner.CloneHierarchy(srcGo, map);
            clone.name = srcGo.name + "(Clone)";
            Transform t = clone.transform;
            if (pos.HasValue)
            {
                if (parent != null) t.SetParentNoNotify(parent, false);
                t.position = pos.Value; t.rotation = rot.Value;
            }
            else if (parent != null)
            {
                if (worldStays)
                {
                    // keep the original's world pose
                    Vector3 wp = srcGo.transform.position; Quaternion wr = srcGo.transform.rotation; Vector3 ls = srcGo.transform.lossyScale;
                    t.SetParentNoNotify(parent, false);
                    t.position = wp; t.rotation = wr;
                    t.SetWorldScaleApprox(ls);
                }
                else t.SetParentNoNotify(parent, false);
            }
            clone.PlaceInScene(parent != null ? parent.gameObject.sceneData : SceneManager.ActiveSceneData);
            clone.RunActivation();
            if (original is GameObject) return clone;
            return (Object)map[original];
        }

        // ---------------- Destroy ----------------
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            EngineLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, so an asset object (one in no scene) is
        /// destroyed like any other. Unity refuses to destroy an asset unless the flag is true, and
        /// logs an error instead.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsAlive(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!IsAlive(obj)) return;
            if (obj is GameObject go) go.DestroyGameObject();
            else if (obj is Component c) c.DestroyComponent();
            else { obj.m_Destroyed = true; obj.OnObjectDestroyed(); }
        }
        internal virtual void OnObjectDestroyed() { }

        internal Object ShallowCopy()
        {
            var c = (Object)MemberwiseClone();
            c.m_InstanceID = System.Threading.Interlocked.Decrement(ref s_nextId);
            c.m_Destroyed = false;
            lock (s_Tracked) s_Tracked.Add(new WeakReference<Object>(c));
            return c;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (!IsAlive(target)) return;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.PlaceInScene(SceneManager.DontDestroySceneData, true);
        }

        // ---------------- Find ----------------
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object FindObjectOfType(Type type) => FindAll(type, false).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type) => FindAll(type, false).ToArray();

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (var go in GameObject.AllSceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) { yield return go; }
                foreach (var c in go.m_Components)
                {
                    if (!IsAlive(c) || !type.IsInstanceOfType(c)) continue;
                    yield return c;
                }
            }
            foreach (var so in ScriptableObject.s_Live)
                if (IsAlive(so) && type.IsInstanceOfType(so)) yield return so;
        }
    }
}
