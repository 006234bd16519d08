// Stand-in for UnityEngine.GameObject (Unity engine core): components, activation and life cycle, tags/layers, Find, SendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        // every GameObject that is in a scene (or the DontDestroyOnLoad scene), in creation order
        static readonly List<GameObject> s_All = new List<GameObject>();
        internal static IEnumerable<GameObject> AllSceneObjects() => s_All.Where(g => g.sceneData != null && IsAlive(g)).ToArray();
        internal static void ClearRegistry() => s_All.Clear();

        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal SceneData sceneData;       // null: an asset (prefab) that is in no scene
        internal long m_RootOrder;          // order among the roots of its scene
        static long s_NextRootOrder;
        internal static long NextRootOrder(int count = 1) { long r = s_NextRootOrder; s_NextRootOrder += count; return r; }
        internal bool m_ActiveSelf = true;
        string m_Tag = "Untagged";
        int m_Layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components) : this(name, SceneManager.ActiveSceneData, components) { }

        internal GameObject(string name, SceneData scene, Type[] components)
        {
            this.name = name;
            bool rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            PlaceInScene(scene);
            if (components != null)
                foreach (var t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        internal static GameObject CreateAsset(string name)
        {
            return new GameObject(name, null, new Type[0]);
        }

        internal void PlaceInScene(SceneData scene, bool force = false)
        {
            if (scene == sceneData && !force) return;
            bool had = sceneData != null;
            m_RootOrder = NextRootOrder();
            foreach (var t in m_Transform.SelfAndDescendants()) t.gameObject.sceneData = scene;
            if (!had && scene != null) foreach (var t in m_Transform.SelfAndDescendants()) if (!s_All.Contains(t.gameObject)) s_All.Add(t.gameObject);
        }

        public bool isStatic { get; set; }

        internal void CopyStateFrom(GameObject s)
        {
            m_ActiveSelf = s.m_ActiveSelf; m_Tag = s.m_Tag; m_Layer = s.m_Layer; isStatic = s.isStatic; hideFlags = s.hideFlags;
        }
        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        public Scene scene => sceneData != null ? new Scene(sceneData.handle) : default;

        public bool CompareTag(string tag) => m_Tag == tag;
        public int layer
        {
            get => m_Layer;
            set { if (value < 0 || value > 31) Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]"); else m_Layer = value; }
        }

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (sceneData == null || m_Destroyed) return false;
                for (Transform t = m_Transform; t != null; t = t.parent) if (!t.gameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            var before = m_Transform.SelfAndDescendants().Select(t => (t.gameObject, t.gameObject.activeInHierarchy)).ToList();
            m_ActiveSelf = value;
            if (value) RunActivation(before.Where(p => !p.Item2).Select(p => p.Item1));
            else
                foreach (var (go, was) in before)
                    if (was && !go.activeInHierarchy) go.OnDeactivated();
        }

        // Awake (first time) then OnEnable for every newly active object of this hierarchy
        internal void RunActivation() => RunActivation(m_Transform.SelfAndDescendants().Select(t => t.gameObject).ToList());
        internal void RunActivation(IEnumerable<GameObject> candidates)
        {
            foreach (var go in candidates.ToList())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.m_Components.ToArray())
                    if (c is Behaviour b && IsAlive(b)) { b.OnOwnerActivated(); if (!go.activeInHierarchy) break; }
            }
        }
        void OnDeactivated()
        {
            foreach (var c in m_Components.ToArray())
                if (c is Behaviour b && IsAlive(b)) b.OnOwnerDeactivated();
        }

        // ---------------- components ----------------
        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError($"AddComponent asking for invalid type '{componentType}'");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform)) return ReplaceWithRectTransform();
                return null;
            }
            if (componentType.GetCustomAttributes(typeof(DisallowMultipleComponent), true).Length > 0 && GetComponent(componentType) != null)
            {
                Debug.LogWarning($"Can't add component '{componentType.Name}' to {name} because such a component is already added to the game object!");
                return null;
            }
            // a Canvas lives on a RectTransform, as in Unity
            if (componentType.FullName == "UnityEngine.Canvas" && !(m_Transform is RectTransform)) ReplaceWithRectTransform();
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null && !rt.IsAbstract) AddComponent(rt);
            Component c = ObjectCloner.NewComponent(componentType);
            AttachComponent(c);
            bool made = ObjectCloner.FillSceneReferences(c);
            if (c is Behaviour b && activeInHierarchy) b.OnOwnerActivated();
            if (made && activeInHierarchy) RunActivation();     // then the engine components and placeholders made for it
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal void AttachComponent(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
        }

        RectTransform ReplaceWithRectTransform()
        {
            var old = m_Transform;
            var rt = new RectTransform();
            rt.m_GameObject = this;
            rt.CopyFromTransform(old);
            rt.SetLocalPosition(old.m_LocalPosition);
            m_Components[m_Components.IndexOf(old)] = rt;
            m_Transform = rt;
            old.m_Destroyed = true;
            return rt;
        }

        public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => IsAlive(c) && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public T[] GetComponents<T>() => m_Components.Where(c => IsAlive(c) && c is T).Cast<T>().ToArray();

        IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            foreach (var t in m_Transform.SelfAndDescendants(includeInactive ? null : (Func<Transform, bool>)(x => x.gameObject.activeInHierarchy || x.gameObject.sceneData == null && x.gameObject.activeSelfChain())))
                foreach (var c in t.gameObject.m_Components)
                    if (IsAlive(c) && type.IsInstanceOfType(c)) yield return c;
        }
        internal bool activeSelfChain()
        {
            for (Transform t = m_Transform; t != null; t = t.parent) if (!t.gameObject.m_ActiveSelf) return false;
            return true;
        }
        IEnumerable<Component> InParent(Type type, bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.parent)
            {
                if (!includeInactive && !(t.gameObject.activeInHierarchy || t.gameObject.sceneData == null && t.gameObject.activeSelfChain())) continue;
                foreach (var c in t.gameObject.m_Components)
                    if (IsAlive(c) && type.IsInstanceOfType(c)) yield return c;
            }
        }

        public T GetComponentInChildren<T>() => (T)(object)InChildren(typeof(T), false).FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)InChildren(typeof(T), includeInactive).FirstOrDefault();
        public Component[] GetComponentsInChildren(Type type) => InChildren(type, false).ToArray();
        public T[] GetComponentsInChildren<T>() => InChildren(typeof(T), false).Cast<T>().ToArray();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public Component GetComponentInParent(Type type) => InParent(type, false).FirstOrDefault();
        public T GetComponentInParent<T>() => (T)(object)InParent(typeof(T), false).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => InParent(typeof(T), false).Cast<T>().ToArray();
        public T[] GetComponentsInParent<T>(bool includeInactive) => InParent(typeof(T), includeInactive).Cast<T>().ToArray();

        // ---------------- destruction ----------------
        bool m_Destroying;
        internal void DestroyGameObject()
        {
            if (m_Destroyed || m_Destroying) return;
            m_Destroying = true;
            bool wasActive = activeInHierarchy;
            var parent = m_Transform.parent;
            // children first (deepest last destroyed in Unity order does not matter much here)
            foreach (var child in m_Transform.m_Children.ToArray()) child.gameObject.DestroyGameObject();
            foreach (var c in m_Components.ToArray())
            {
                if (c is Behaviour b && IsAlive(b)) b.OnOwnerDestroyed(wasActive);
            }
            foreach (var c in m_Components.ToArray()) { c.m_Destroyed = true; c.OnObjectDestroyed(); }
            m_Destroyed = true;
            if (parent != null) parent.m_Children.Remove(m_Transform);
            m_Transform.m_Parent = null;
            s_All.Remove(this);
        }

        // ---------------- find ----------------
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string path = name.TrimStart('/');
            bool rootOnly = name.StartsWith("/");
            string[] parts = path.Split('/');
            foreach (var go in AllSceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go.name != parts[parts.Length - 1]) continue;
                // check the path upwards
                Transform t = go.m_Transform; bool ok = true;
                for (int i = parts.Length - 2; i >= 0; i--)
                {
                    t = t.parent;
                    if (t == null || t.name != parts[i]) { ok = false; break; }
                }
                if (ok && rootOnly && t.parent != null) ok = false;
                if (ok) return go;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that is not defined in the project gives null here, and FindGameObjectsWithTag
        /// gives an empty array, where Unity throws a UnityException for such a tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => AllSceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.m_Tag == tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) => AllSceneObjects().Where(g => g.activeInHierarchy && g.m_Tag == tag).ToArray();

        // ---------------- messages ----------------
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            // a Start sent before the engine's counts as it (a singleton made on first use is started at once, as its scene's object was)
            if (methodName == "Start") foreach (var c in m_Components) if (c is Behaviour b && b.isActiveAndEnabled) b.m_Started = true;
            if (!Messages.SendToObject(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }

    // Reflection-based message dispatch (SendMessage and the life-cycle messages)
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> s_Cache = new Dictionary<(Type, string), MethodInfo[]>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // all methods named `name` visible on the type (most-derived first), private base methods included
        internal static MethodInfo[] Find(Type type, string name)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((type, name), out var m)) return m;
                var list = new List<MethodInfo>();
                for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                    foreach (var mi in t.GetMethods(Flags))
                        if (mi.Name == name && !mi.IsGenericMethodDefinition && !list.Any(x => x.GetBaseDefinition() == mi.GetBaseDefinition() && SameParams(x, mi)))
                            list.Add(mi);
                m = list.ToArray();
                s_Cache[(type, name)] = m;
                return m;
            }
        }
        static bool SameParams(MethodInfo a, MethodInfo b) =>
            a.GetParameters().Select(p => p.ParameterType).SequenceEqual(b.GetParameters().Select(p => p.ParameterType));

        internal static MethodInfo FindParameterless(Type type, string name) => Find(type, name).FirstOrDefault(m => m.GetParameters().Length == 0);

        // invoke `name` on every MonoBehaviour of the object; true if some receiver existed
        internal static bool SendToObject(GameObject go, string name, object value)
        {
            bool any = false;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || !Object.IsAlive(mb)) continue;
                if (Call(mb, name, value, true)) any = true;
            }
            return any;
        }

        internal static bool Call(MonoBehaviour mb, string name, object value, bool hasValue)
        {
            MethodInfo target = null; object[] args = null;
            foreach (var m in Find(mb.GetType(), name))
            {
                var ps = m.GetParameters();
                if (ps.Length == 0) { if (target == null) { target = m; args = new object[0]; } }
                else if (ps.Length == 1 && hasValue && (value == null ? !ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null : ps[0].ParameterType.IsInstanceOfType(value)))
                { target = m; args = new[] { value }; break; }
            }
            if (target == null) return false;
            object r;
            try { r = target.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); return true; }
            if (r is System.Collections.IEnumerator en) mb.StartCoroutine(en);
            return true;
        }
    }
}
