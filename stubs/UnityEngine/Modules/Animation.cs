// Stand-in for the Unity engine animation module: Animator (parameters, states, layers kept), AnimatorStateInfo, controllers, legacy Animation, AnimationClip/AnimationEvent, StateMachineBehaviour, Avatar.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public class AnimatorControllerParameter
    {
        public string name = "";
        public AnimatorControllerParameterType type;
        public float defaultFloat;
        public int defaultInt;
        public bool defaultBool;
        public int nameHash => Animator.StringToHash(name);
    }

    public struct AnimatorStateInfo
    {
        internal int m_name, m_path, m_tag;
        internal float m_normalizedTime, m_length, m_speed;
        internal bool m_loop;
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_name || h == m_path; }
        public bool IsTag(string tag) => Animator.StringToHash(tag) == m_tag;
        public int fullPathHash => m_path;
        public int shortNameHash => m_name;
        [Obsolete("Use shortNameHash or fullPathHash")] public int nameHash => m_path;
        public int tagHash => m_tag;
        public float normalizedTime => m_normalizedTime;
        public float length => m_length;
        public float speed => m_speed;
        public float speedMultiplier => 1f;
        public bool loop => m_loop;
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_clip; internal float m_weight;
        public AnimationClip clip => m_clip;
        public float weight => m_weight;
    }

    public class AnimationClip : Object
    {
        readonly List<AnimationEvent> m_events = new List<AnimationEvent>();
        public float length = 1f;
        public float frameRate = 60f;
        public WrapMode wrapMode;
        public bool legacy;
        public bool isLoopingClip;
        public bool isLooping => isLoopingClip || wrapMode == WrapMode.Loop;
        public Bounds localBounds;
        public bool empty => false;
        public AnimationEvent[] events { get => m_events.ToArray(); set { m_events.Clear(); if (value != null) m_events.AddRange(value); } }
        public void AddEvent(AnimationEvent evt) { if (evt != null) { m_events.Add(evt); m_events.Sort((a, b) => a.time.CompareTo(b.time)); } }
        public void SampleAnimation(GameObject go, float time) { }
    }

    public sealed class AnimationEvent
    {
        public string functionName = "";
        public string stringParameter = "";
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
        public float time;
        public SendMessageOptions messageOptions = SendMessageOptions.RequireReceiver;
        public AnimationState animationState { get; internal set; }
        public AnimatorStateInfo animatorStateInfo { get; internal set; }
        public AnimatorClipInfo animatorClipInfo { get; internal set; }
        public bool isFiredByLegacy => animationState != null;
        public bool isFiredByAnimator => animationState == null;
    }

    public class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimationClip> m_clips = new List<AnimationClip>();
        public virtual AnimationClip[] animationClips => m_clips.ToArray();
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> m_overrides = new Dictionary<string, AnimationClip>();
        public RuntimeAnimatorController runtimeAnimatorController;
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public AnimationClip this[string name]
        {
            get
            {
                if (m_overrides.TryGetValue(name, out var c)) return c;
                if (runtimeAnimatorController != null) foreach (var o in runtimeAnimatorController.animationClips) if (o != null && o.name == name) return o;
                return null;
            }
            set => m_overrides[name] = value;
        }
        public AnimationClip this[AnimationClip clip] { get => clip == null ? null : this[clip.name]; set { if (clip != null) this[clip.name] = value; } }
        public int overridesCount => runtimeAnimatorController != null ? runtimeAnimatorController.animationClips.Length : 0;
        public override AnimationClip[] animationClips
        {
            get
            {
                var src = runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : new AnimationClip[0];
                var r = new AnimationClip[src.Length];
                for (int i = 0; i < src.Length; i++) r[i] = src[i] != null && m_overrides.TryGetValue(src[i].name, out var c) && c != null ? c : src[i];
                return r;
            }
        }
        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            if (runtimeAnimatorController == null) return;
            foreach (var o in runtimeAnimatorController.animationClips)
                overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(o, o != null && m_overrides.TryGetValue(o.name, out var c) ? c : null));
        }
        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (var kv in overrides) if (kv.Key != null) m_overrides[kv.Key.name] = kv.Value;
        }
    }

    public class Avatar : Object
    {
        public bool isValid => true;
        public bool isHuman;
    }


    // Animator: parameters and current state per layer are kept; time advances from the game clock.
    public class Animator : Behaviour
    {
        sealed class Param { public AnimatorControllerParameterType type; public float f; public int i; public bool b; public string name; }
        sealed class LayerState
        {
            public string name = "";
            public float weight;
            public int state, path, tag;
            public float start, length = 1f;
            public bool has;
        }

        readonly Dictionary<int, Param> m_params = new Dictionary<int, Param>();
        readonly List<int> m_paramOrder = new List<int>();
        readonly List<LayerState> m_layers = new List<LayerState> { new LayerState { name = "Base Layer", weight = 1f } };
        RuntimeAnimatorController m_controller;

        public float speed = 1f;
        public AnimatorUpdateMode updateMode;
        public bool applyRootMotion;
        public bool fireEvents = true;
        public bool logWarnings = true;
        public bool keepAnimatorControllerStateOnDisable;
        public Avatar avatar;
        public bool isHuman => avatar != null && avatar.isHuman;
        public bool hasRootMotion => false;
        public Vector3 deltaPosition => Vector3.zero;
        public Quaternion deltaRotation => Quaternion.identity;
        public Vector3 velocity => Vector3.zero;
        public Vector3 angularVelocity => Vector3.zero;
        public Vector3 rootPosition { get => transform.position; set => transform.position = value; }
        public Quaternion rootRotation { get => transform.rotation; set => transform.rotation = value; }
        public float playbackTime;
        // Initialized once enabled on an active object (controllers are engine content and may be blank).
        public bool isInitialized => isActiveAndEnabled;
        public bool hasBoundPlayables => false;

        public RuntimeAnimatorController runtimeAnimatorController { get => m_controller; set => m_controller = value; }

        public static int StringToHash(string name)
        {
            if (name == null) return 0;
            // CRC-32 of the UTF-8 bytes, as an int.
            uint crc = 0xFFFFFFFFu;
            foreach (byte bt in System.Text.Encoding.UTF8.GetBytes(name))
            {
                crc ^= bt;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        float Now => updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledTime : Time.time;

        Param Get(int id, AnimatorControllerParameterType type, string name)
        {
            if (!m_params.TryGetValue(id, out var p))
            {
                p = new Param { type = type, name = name };
                m_params[id] = p; m_paramOrder.Add(id);
            }
            else if (name != null && p.name == null) p.name = name;
            return p;
        }

        public void SetBool(string name, bool value) => Get(StringToHash(name), AnimatorControllerParameterType.Bool, name).b = value;
        public void SetBool(int id, bool value) => Get(id, AnimatorControllerParameterType.Bool, null).b = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_params.TryGetValue(id, out var p) && (p.type == AnimatorControllerParameterType.Bool || p.type == AnimatorControllerParameterType.Trigger) && p.b;
        public void SetTrigger(string name) { var p = Get(StringToHash(name), AnimatorControllerParameterType.Trigger, name); p.b = true; }
        public void SetTrigger(int id) { var p = Get(id, AnimatorControllerParameterType.Trigger, null); p.b = true; }
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) { if (m_params.TryGetValue(id, out var p)) p.b = false; }
        public void SetFloat(string name, float value) => Get(StringToHash(name), AnimatorControllerParameterType.Float, name).f = value;
        public void SetFloat(int id, float value) => Get(id, AnimatorControllerParameterType.Float, null).f = value;
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => SetFloat(id, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => m_params.TryGetValue(id, out var p) ? p.f : 0f;
        public void SetInteger(string name, int value) => Get(StringToHash(name), AnimatorControllerParameterType.Int, name).i = value;
        public void SetInteger(int id, int value) => Get(id, AnimatorControllerParameterType.Int, null).i = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => m_params.TryGetValue(id, out var p) ? p.i : 0;
        public bool IsParameterControlledByCurve(string name) => false;
        public bool IsParameterControlledByCurve(int id) => false;

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var r = new AnimatorControllerParameter[m_paramOrder.Count];
                for (int i = 0; i < r.Length; i++) r[i] = MakeParam(m_paramOrder[i]);
                return r;
            }
        }
        public int parameterCount => m_paramOrder.Count;
        public AnimatorControllerParameter GetParameter(int index)
        {
            if (index < 0 || index >= m_paramOrder.Count) throw new IndexOutOfRangeException("Animator.GetParameter: index out of range");
            return MakeParam(m_paramOrder[index]);
        }
        AnimatorControllerParameter MakeParam(int id)
        {
            var p = m_params[id];
            return new AnimatorControllerParameter { name = p.name ?? id.ToString(), type = p.type, defaultBool = p.b, defaultFloat = p.f, defaultInt = p.i };
        }

        // Layers
        public int layerCount => m_layers.Count;
        LayerState Layer(int i)
        {
            if (i < 0) throw new ArgumentOutOfRangeException(nameof(i));
            while (m_layers.Count <= i) m_layers.Add(new LayerState { name = "Layer " + m_layers.Count });
            return m_layers[i];
        }
        public string GetLayerName(int layerIndex) => layerIndex >= 0 && layerIndex < m_layers.Count ? m_layers[layerIndex].name : null;
        public int GetLayerIndex(string layerName) => m_layers.FindIndex(l => l.name == layerName);
        public float GetLayerWeight(int layerIndex) => layerIndex >= 0 && layerIndex < m_layers.Count ? m_layers[layerIndex].weight : 0f;
        public void SetLayerWeight(int layerIndex, float weight) => Layer(layerIndex).weight = weight;

        // States: Play/CrossFade record the state (by name or hash) with the time it started.
        void Enter(int layer, int stateHash, int pathHash, float normalizedTime)
        {
            var l = Layer(layer < 0 ? 0 : layer);
            l.state = stateHash; l.path = pathHash; l.has = true;
            l.length = FindLength(stateHash);
            float nt = float.IsNegativeInfinity(normalizedTime) || float.IsNaN(normalizedTime) ? 0f : normalizedTime;
            l.start = Now - nt * l.length / (speed != 0f ? speed : 1f);
        }
        float FindLength(int stateHash)
        {
            if (m_controller != null) foreach (var c in m_controller.animationClips) if (c != null && StringToHash(c.name) == stateHash) return c.length > 0f ? c.length : 1f;
            return 1f;
        }
        static int ShortHash(string stateName, out int path)
        {
            path = StringToHash(stateName);
            int dot = stateName.LastIndexOf('.');
            return dot >= 0 ? StringToHash(stateName.Substring(dot + 1)) : path;
        }
        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) { int s = ShortHash(stateName, out var p); Enter(layer, s, p, normalizedTime); }
        public void Play(int stateNameHash) => Play(stateNameHash, -1, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer) => Play(stateNameHash, layer, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer, float normalizedTime) => Enter(layer, stateNameHash, stateNameHash, normalizedTime);
        public void PlayInFixedTime(string stateName, int layer, float fixedTime) => Play(stateName, layer, 0f);
        public void CrossFade(string stateName, float normalizedTransitionDuration) => Play(stateName, -1, 0f);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) => Play(stateName, layer, 0f);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) => Play(stateName, layer, normalizedTimeOffset);
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) => Play(stateHashName, layer, normalizedTimeOffset);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) => Play(stateName, -1, 0f);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer) => Play(stateName, layer, 0f);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer, float fixedTimeOffset) => Play(stateName, layer, 0f);
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer, float fixedTimeOffset) => Play(stateHashName, layer, 0f);

        // A state exists once it has been played on that layer (controllers are engine content).
        public bool HasState(int layerIndex, int stateID) =>
            layerIndex >= 0 && layerIndex < m_layers.Count && m_layers[layerIndex].has && (m_layers[layerIndex].state == stateID || m_layers[layerIndex].path == stateID);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (layerIndex < 0 || layerIndex >= m_layers.Count) return default;
            var l = m_layers[layerIndex];
            if (!l.has) return new AnimatorStateInfo { m_length = 1f, m_speed = speed };
            float nt = (Now - l.start) * speed / (l.length > 0f ? l.length : 1f);
            return new AnimatorStateInfo { m_name = l.state, m_path = l.path, m_tag = l.tag, m_normalizedTime = nt, m_length = l.length, m_speed = speed };
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        public bool IsInTransition(int layerIndex) => false;
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (layerIndex < 0 || layerIndex >= m_layers.Count || m_controller == null) return new AnimatorClipInfo[0];
            var l = m_layers[layerIndex];
            foreach (var c in m_controller.animationClips) if (c != null && StringToHash(c.name) == l.state) return new[] { new AnimatorClipInfo { m_clip = c, m_weight = 1f } };
            return new AnimatorClipInfo[0];
        }
        public int GetCurrentAnimatorClipInfoCount(int layerIndex) => GetCurrentAnimatorClipInfo(layerIndex).Length;
        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];

        // Advances this animator's clock by deltaTime (seconds), as a manual update does.
        public void Update(float deltaTime)
        {
            foreach (var l in m_layers) l.start -= deltaTime;
        }
        public void Rebind()
        {
            foreach (var l in m_layers) { l.has = false; l.state = l.path = l.tag = 0; }
            foreach (var p in m_params.Values) { if (p.type == AnimatorControllerParameterType.Trigger) p.b = false; }
        }
        public void StartPlayback() { }
        public void StopPlayback() { }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash) { }
        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash) { }
    }

    // ---------------- Legacy Animation ----------------
    public sealed class AnimationState
    {
        internal float m_start;
        public bool enabled;
        public float weight;
        public WrapMode wrapMode;
        public float time;
        public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }
        public float speed = 1f;
        public float normalizedSpeed { get => length > 0f ? speed / length : 0f; set => speed = value * length; }
        public float length => clip != null ? clip.length : 0f;
        public int layer;
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
    }

    // Legacy component: clips by name; playing lasts the clip's length (scaled by speed) unless it loops.
    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_states = new List<AnimationState>();
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        public bool animatePhysics;
        public Bounds localBounds;

        AnimationState Find(string name) => m_states.Find(s => s.name == name);
        public AnimationState this[string name] => Find(name);
        public int GetClipCount() => m_states.Count;
        public AnimationClip GetClip(string name) => Find(name)?.clip;
        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            var s = Find(newName);
            if (s == null) { s = new AnimationState { name = newName }; m_states.Add(s); }
            s.clip = clip; s.wrapMode = clip.wrapMode;
        }
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) => AddClip(clip, newName);
        public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame, bool addLoopFrame) => AddClip(clip, newName);
        public void RemoveClip(string clipName) => m_states.RemoveAll(s => s.name == clipName);
        public void RemoveClip(AnimationClip clip) => m_states.RemoveAll(s => s.clip == clip);

        static bool Loops(AnimationState s) => s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong || s.wrapMode == WrapMode.ClampForever;
        void Tick(AnimationState s)
        {
            if (!s.enabled) return;
            s.time = (Time.time - s.m_start) * s.speed;
            if (!Loops(s) && s.length >= 0f && Mathf.Abs(s.time) >= s.length) { s.enabled = false; s.time = 0f; }
        }
        public bool isPlaying { get { foreach (var s in m_states) { Tick(s); if (s.enabled) return true; } return false; } }
        public bool IsPlaying(string name) { var s = Find(name); if (s == null) return false; Tick(s); return s.enabled; }

        public bool Play() => clip != null ? PlayState(EnsureDefault()) : (m_states.Count > 0 && PlayState(m_states[0]));
        public bool Play(string animation) { var s = Find(animation); return s != null && PlayState(s); }
        AnimationState EnsureDefault() { var s = Find(clip.name); if (s == null) { AddClip(clip, clip.name); s = Find(clip.name); } return s; }
        bool PlayState(AnimationState s)
        {
            foreach (var o in m_states) if (o != s && o.layer == s.layer) o.enabled = false;
            s.enabled = true; s.weight = 1f; s.time = 0f; s.m_start = Time.time;
            return true;
        }
        public void CrossFade(string animation) => Play(animation);
        public void CrossFade(string animation, float fadeLength) => Play(animation);
        public void Blend(string animation) { var s = Find(animation); if (s != null && !s.enabled) { s.enabled = true; s.m_start = Time.time; } }
        public void Blend(string animation, float targetWeight) => Blend(animation);
        public void Blend(string animation, float targetWeight, float fadeLength) => Blend(animation);
        public AnimationState PlayQueued(string animation) { Play(animation); return Find(animation); }
        public AnimationState CrossFadeQueued(string animation) => PlayQueued(animation);
        public AnimationState CrossFadeQueued(string animation, float fadeLength) => PlayQueued(animation);
        public void Stop() { foreach (var s in m_states) { s.enabled = false; s.time = 0f; } }
        public void Stop(string name) { var s = Find(name); if (s != null) { s.enabled = false; s.time = 0f; } }
        public void Rewind() { foreach (var s in m_states) { s.time = 0f; s.m_start = Time.time; } }
        public void Rewind(string name) { var s = Find(name); if (s != null) { s.time = 0f; s.m_start = Time.time; } }
        public void Sample() { }
        public IEnumerator GetEnumerator() => m_states.GetEnumerator();
    }
}
