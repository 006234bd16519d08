// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour and ScriptableObject (Unity engine core): life-cycle messages, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;
        internal override string GetNameInternal() => m_GameObject != null ? m_GameObject.name : base.GetNameInternal();
        internal override void SetNameInternal(string v) { if (m_GameObject != null) m_GameObject.name = v; else base.SetNameInternal(v); }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>() => m_GameObject.GetComponentsInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive) => m_GameObject.GetComponentsInParent<T>(includeInactive);

        // removes this component from its object (Destroy(component))
        bool m_Removing;
        internal void DestroyComponent()
        {
            if (m_Destroyed || m_Removing) return;
            m_Removing = true;
            if (this is Behaviour b) b.OnOwnerDestroyed(m_GameObject != null && m_GameObject.activeInHierarchy);
            m_Destroyed = true;
            m_GameObject?.m_Components.Remove(this);
            OnObjectDestroyed();
        }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        internal bool m_Awoken, m_Started, m_EnabledCalled;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Destroyed || m_GameObject == null || !m_GameObject.activeInHierarchy || !m_Awoken) return;
                if (value) CallEnable(); else CallDisable();
            }
        }
        internal void SetEnabledRaw(bool v) => m_Enabled = v;
        public bool isActiveAndEnabled => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy && !m_Destroyed;

        internal void OnOwnerActivated()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                EngineLoop.Register(this);
                LifeCycle.Send(this, "Awake");
                if (m_Destroyed || !m_GameObject.activeInHierarchy) return;
            }
            if (m_Enabled) CallEnable();
        }
        internal void OnOwnerDeactivated()
        {
            if (m_Enabled && m_EnabledCalled) CallDisable();
            if (this is MonoBehaviour mb) mb.StopAllCoroutines();
        }
        bool m_DestroyCalled;
        internal void OnOwnerDestroyed(bool wasActive)
        {
            if (m_Destroyed || m_DestroyCalled) return;
            m_DestroyCalled = true;
            if (wasActive && m_Enabled && m_EnabledCalled) CallDisable();
            if (this is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
            if (m_Awoken) LifeCycle.Send(this, "OnDestroy");
        }
        void CallEnable()
        {
            if (m_EnabledCalled) return;
            m_EnabledCalled = true;
            LifeCycle.Send(this, "OnEnable");
        }
        void CallDisable()
        {
            if (!m_EnabledCalled) return;
            m_EnabledCalled = false;
            LifeCycle.Send(this, "OnDisable");
        }
    }

    // sends life-cycle messages to behaviours (found by reflection, private ones included); exceptions are logged
    internal static class LifeCycle
    {
        internal static void Send(Behaviour b, string message)
        {
            var m = Messages.FindParameterless(b.GetType(), message);
            if (m == null) return;
            object r;
            try { r = m.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, b); return; }
            catch (Exception e) { Debug.LogException(e, b); return; }
            // Any message whose method returns an IEnumerator is started as a coroutine here, if
            // the object is alive and active. Unity does this for Start but not for Awake,
            // OnEnable or the per-frame messages.
            if (r is IEnumerator en && b is MonoBehaviour mb && Object.IsAlive(mb) && mb.gameObject.activeInHierarchy) mb.StartCoroutine(en);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
        internal readonly List<InvokeEntry> m_Invokes = new List<InvokeEntry>();

        public static void print(object message) => Debug.Log(message);

        // ---------------- coroutines ----------------
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!IsAlive(this) || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{(IsAlive(this) ? name : "null")}' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine, null);
            m_Coroutines.Add(co);
            Scheduler.Start(co);
            return co;
        }
        /// <summary>
        /// In this stub coroutines can be started and stopped only through IEnumerator or Coroutine
        /// references. Unity also accepts a method-name string for both.
        /// </summary>
        public void StopCoroutine(IEnumerator routine)
        {
            if (routine == null) return;
            foreach (var c in m_Coroutines.ToArray()) if (c.m_Root == routine) c.Stop();
        }
        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopAllCoroutines() { foreach (var c in m_Coroutines.ToArray()) c.Stop(); }

        // ---------------- Invoke ----------------
        internal sealed class InvokeEntry { public string method; public float due; public float rate; }

        /// <summary>
        /// This is the only CancelInvoke form in the stub. Unity also has CancelInvoke(string),
        /// which cancels the pending calls of a single method.
        /// </summary>
        public void CancelInvoke() => m_Invokes.Clear();

        // runs the Invokes that are due; true while some remain
        internal bool RunInvokes()
        {
            if (!IsAlive(this)) { m_Invokes.Clear(); return false; }
            foreach (var e in m_Invokes.ToArray())
            {
                if (!m_Invokes.Contains(e) || e.due > Time.time) continue;
                if (e.rate > 0f) e.due += e.rate; else m_Invokes.Remove(e);
                if (!isActiveAndEnabled && e.rate > 0f) continue;
                if (!Messages.Call(this, e.method, null, false))
                    Debug.LogError($"Trying to Invoke method: {GetType().Name}.{e.method} couldn't be called.");
                if (!IsAlive(this)) { m_Invokes.Clear(); return false; }
            }
            return m_Invokes.Count > 0;
        }
    }

    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_Live = new List<ScriptableObject>();

        public ScriptableObject() { lock (s_Live) s_Live.Add(this); }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            var awake = Messages.FindParameterless(type, "Awake");
            var enable = Messages.FindParameterless(type, "OnEnable");
            try { awake?.Invoke(so, null); enable?.Invoke(so, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, so); }
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        internal override void OnObjectDestroyed()
        {
            lock (s_Live) s_Live.Remove(this);
            var m = Messages.FindParameterless(GetType(), "OnDisable");
            try { m?.Invoke(this, null); Messages.FindParameterless(GetType(), "OnDestroy")?.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, this); }
        }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        /// <summary>
        /// Unity's class also has a constructor that takes a message and an inner exception, which
        /// this stub lacks.
        /// </summary>
        public UnityException(string message) : base(message) { }
    }
}
