// Stand-in for Unity's Instantiate copy (Unity engine core): clones a GameObject hierarchy and its components' serialized fields, remapping references inside the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_Engine = typeof(Object).Assembly;
        static readonly HashSet<Type> s_CoreBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(RectTransform), typeof(object) };

        internal static bool IsEngineType(Type t) => t.Assembly == s_Engine;

        internal static Component NewComponent(Type t)
        {
            try { return (Component)Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return (Component)RuntimeHelpers.GetUninitializedObject(t); }
        }
        static object NewInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        // Instantiate of a non-GameObject asset (ScriptableObject, Material, ...)
        internal static Object CloneStandalone(Object original)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Object copy;
            if (original is ScriptableObject && !IsEngineType(original.GetType())) copy = (Object)NewInstance(original.GetType());
            else { copy = original.ShallowCopy(); if (copy is ScriptableObject so) lock (ScriptableObject.s_Live) ScriptableObject.s_Live.Add(so); }
            map[original] = copy;
            CopyFields(original, copy, map);
            return copy;
        }

        internal static GameObject CloneHierarchy(GameObject src, Dictionary<object, object> map)
        {
            var pairs = new List<(GameObject s, GameObject d)>();
            GameObject root = CloneNode(src, null, map, pairs);
            // components first (so references between them can be remapped), then their fields
            var comps = new List<(Component s, Component d)>();
            foreach (var (s, d) in pairs)
                foreach (var c in s.m_Components)
                {
                    if (c is Transform || !Object.IsAlive(c)) continue;
                    var nc = NewComponent(c.GetType());
                    d.AttachComponent(nc);
                    if (c is Behaviour b) ((Behaviour)nc).SetEnabledRaw(b.enabled);
                    nc.hideFlags = c.hideFlags;
                    map[c] = nc;
                    comps.Add((c, nc));
                }
            foreach (var (s, d) in comps) CopyFields(s, d, map);
            return root;
        }

        static GameObject CloneNode(GameObject s, Transform parent, Dictionary<object, object> map, List<(GameObject, GameObject)> pairs)
        {
            var types = s.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0];
            var d = new GameObject(s.name, null, types);
            d.CopyStateFrom(s);
            var st = s.transform; var dt = d.transform;
            dt.m_LocalPosition = st.m_LocalPosition; dt.m_LocalRotation = st.m_LocalRotation; dt.m_LocalScale = st.m_LocalScale;
            if (st is RectTransform srt && dt is RectTransform drt) drt.CopyRectFrom(srt);
            if (parent != null) dt.SetParentNoNotify(parent, false);
            map[s] = d; map[st] = dt;
            pairs.Add((s, d));
            foreach (var child in st.m_Children) CloneNode(child.gameObject, dt, map, pairs);
            return d;
        }

        // copies the serialized state of `src` into `dst` (game types: public/[SerializeField] fields; engine stand-in types: all fields)
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != null && !s_CoreBases.Contains(t); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsLiteral) continue;
                    if (!engine && (!IsSerializedField(f) || !IsSerializableType(f.FieldType))) continue;
                    object v = f.GetValue(src);
                    try { f.SetValue(dst, CloneValue(v, map, engine)); }
                    catch (FieldAccessException) { }
                }
            }
        }

        // A game component made outside a scene (AddComponent) stands in for one the engine would load from a scene or
        // prefab, which are engine content here: its serialized references to objects, transforms and components that
        // are still unset (or empty arrays of them) get blank placeholders, a child object named after the field (holding the
        // component, for a component reference; active, as a scene's objects are unless it says otherwise; one for an array),
        // two levels deep; an unset field of a serializable class gets a blank instance, as the engine's serializer makes
        // one; and it gets the engine components that its own code fetches from its own object (GetComponent<T>() on itself
        // or its gameObject).
        [ThreadStatic] static int s_FillDepth;
        internal static bool FillSceneReferences(Component c)     // true: it made something
        {
            if (s_FillDepth >= 2) return false;
            s_FillDepth++;
            var go = c.gameObject; bool active = go.m_ActiveSelf, made = false;
            go.m_ActiveSelf = false;    // what is made for it wakes after it, parent first, as a scene's objects do (GameObject.AddComponent)
            try
            {
                for (Type t = c.GetType(); t != null && !s_CoreBases.Contains(t) && !IsEngineType(t); t = t.BaseType)
                {
                    foreach (Type ct in FetchedEngineComponents(t)) if (go.GetComponent(ct) == null) made |= go.AddComponent(ct) != null;
                    foreach (var f in t.GetFields(Fields))
                    {
                        Type ft = f.FieldType, et = ft.IsArray ? ft.GetElementType() : ft;
                        bool component = typeof(Component).IsAssignableFrom(et) && !et.IsAbstract;
                        if (IsSerializedField(f) && f.GetValue(c) == null && !ft.IsArray && !ft.IsGenericType && ft != typeof(string) && !typeof(Object).IsAssignableFrom(ft) && IsSerializableType(ft)) { f.SetValue(c, Activator.CreateInstance(ft, true)); continue; }
                        if (!IsSerializedField(f) || (et != typeof(GameObject) && !component) || (f.GetValue(c) is Array a ? a.Length > 0 : f.GetValue(c) != null)) continue;
                        var child = new GameObject(f.Name);
                        child.transform.SetParent(c.transform, false);
                        made = true;
                        object v = et == typeof(GameObject) ? child : et == typeof(RectTransform) ? child.AddComponent<RectTransform>() : et == typeof(Transform) ? child.transform : child.AddComponent(et);
                        if (ft.IsArray) { var one = Array.CreateInstance(et, 1); one.SetValue(v, 0); v = one; }
                        f.SetValue(c, v);
                    }
                }
            }
            finally { go.m_ActiveSelf = active; s_FillDepth--; }
            return made;
        }

        // the engine component types T of the calls `this.GetComponent<T>()` and `this.gameObject.GetComponent<T>()` in the IL of t's own methods
        static readonly Dictionary<Type, List<Type>> s_Fetched = new Dictionary<Type, List<Type>>();
        static List<Type> FetchedEngineComponents(Type t)
        {
            if (s_Fetched.TryGetValue(t, out var found)) return found;
            found = new List<Type>();
            foreach (var m in t.GetMethods(Fields | BindingFlags.Static))
            {
                byte[] il = m.GetMethodBody()?.GetILAsByteArray();
                for (int i = 1; il != null && i + 4 < il.Length; i++)
                {
                    var g = Callee(m, il, i);
                    if (g == null || g.Name != "GetComponent" || !g.IsGenericMethod || g.GetParameters().Length != 0) continue;
                    Type ct = g.GetGenericArguments()[0];
                    bool own = il[i - 1] == 0x02 && g.DeclaringType == typeof(Component) || i >= 6 && il[i - 6] == 0x02 && Callee(m, il, i - 5)?.Name == "get_gameObject";
                    if (own && IsEngineType(ct) && typeof(Component).IsAssignableFrom(ct) && !ct.IsAbstract && !found.Contains(ct)) found.Add(ct);
                }
            }
            return s_Fetched[t] = found;
        }
        static MethodBase Callee(MethodInfo m, byte[] il, int i)    // the method called by a call/callvirt at il[i], if it is one
        {
            if (il[i] != 0x28 && il[i] != 0x6F) return null;
            try { return m.Module.ResolveMethod(BitConverter.ToInt32(il, i + 1), m.DeclaringType.IsGenericType ? m.DeclaringType.GetGenericArguments() : null, m.IsGenericMethod ? m.GetGenericArguments() : null); }
            catch (Exception) { return null; }
        }

        static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
            if (t.IsInterface || t.IsAbstract || t == typeof(object)) return false;
            if (t.Assembly == typeof(object).Assembly) return false;   // other .NET types are not serialized by Unity
            if (IsEngineType(t)) return true;
            if (t.IsGenericType && !t.IsValueType && typeof(IEnumerable).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }
        static bool IsSerializableElement(Type t) =>
            !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(t);

        static object CloneValue(object v, Dictionary<object, object> map, bool engine)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || v is Type) return v;
            if (v is Delegate) return null;      // runtime listeners are not part of the serialized state
            if (t.IsValueType)
            {
                if (IsEngineType(t) || t.Namespace != null && t.Namespace.StartsWith("System")) return v;
                object box = v;     // already a boxed copy
                CopyReferenceFieldsOfStruct(box, map, engine);
                return box;
            }
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array arr)
            {
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                map[v] = na;
                for (int i = 0; i < arr.Length; i++) na.SetValue(CloneValue(arr.GetValue(i), map, engine), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var e in (IList)v) { if (e is Delegate) continue; nl.Add(CloneValue(e, map, engine)); }
                return nl;
            }
            if (v is IDictionary dict && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                map[v] = nd;
                foreach (DictionaryEntry e in dict) nd[CloneValue(e.Key, map, engine) ?? e.Key] = CloneValue(e.Value, map, engine);
                return nd;
            }
            if (t.Assembly == typeof(object).Assembly) return v;   // other .NET objects are shared, not copied
            bool deep = IsEngineType(t) ? !(v is IEnumerable) || t.IsDefined(typeof(SerializableAttribute), false) : t.IsDefined(typeof(SerializableAttribute), false);
            if (!deep) return v;     // shared: not part of Unity's serialized copy
            var copy = NewInstance(t);
            map[v] = copy;
            CopyFields(v, copy, map);
            return copy;
        }

        static void CopyReferenceFieldsOfStruct(object box, Dictionary<object, object> map, bool engine)
        {
            foreach (var f in box.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.FieldType.IsPrimitive || f.FieldType.IsEnum) continue;
                object fv = f.GetValue(box);
                if (fv == null) continue;
                try { f.SetValue(box, CloneValue(fv, map, engine)); } catch (FieldAccessException) { }
            }
        }
    }
}
