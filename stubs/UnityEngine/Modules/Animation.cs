// Stand-in for the Unity engine animation module: Animator (parameters, states, layers kept), AnimatorStateInfo, controllers, AnimationClip, StateMachineBehaviour, Avatar.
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
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_name || h == m_path; }
        public bool IsTag(string tag) => Animator.StringToHash(tag) == m_tag;
        public int fullPathHash => m_path;
        public int tagHash => m_tag;
        public float length => m_length;
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_clip; internal float m_weight;
        public AnimationClip clip => m_clip;
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    public class RuntimeAnimatorController : Object
    {
        internal readonly List<AnimationClip> m_clips = new List<AnimationClip>();
        public virtual AnimationClip[] animationClips => m_clips.ToArray();
    }

    public class Avatar : Object
    {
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
        /// <summary>
        /// This stub always returns zero, unlike Unity, which gives the root-motion position change
        /// of the last evaluated frame.
        /// </summary>
        public Vector3 deltaPosition => Vector3.zero;
        // Initialized once enabled on an active object (controllers are engine content and may be blank).
        public bool isInitialized => isActiveAndEnabled;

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

        /// <summary>
        /// This stub creates any parameter on its first Set call and records its type from that
        /// call, unlike Unity, which warns and ignores names that the controller does not define.
        /// </summary>
        public void SetBool(string name, bool value) => Get(StringToHash(name), AnimatorControllerParameterType.Bool, name).b = value;
        public void SetBool(int id, bool value) => Get(id, AnimatorControllerParameterType.Bool, null).b = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => m_params.TryGetValue(id, out var p) && (p.type == AnimatorControllerParameterType.Bool || p.type == AnimatorControllerParameterType.Trigger) && p.b;
        public void SetTrigger(string name) { var p = Get(StringToHash(name), AnimatorControllerParameterType.Trigger, name); p.b = true; }
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) { if (m_params.TryGetValue(id, out var p)) p.b = false; }
        public void SetFloat(string name, float value) => Get(StringToHash(name), AnimatorControllerParameterType.Float, name).f = value;
        public void SetFloat(int id, float value) => Get(id, AnimatorControllerParameterType.Float, null).f = value;
        public float GetFloat(int id) => m_params.TryGetValue(id, out var p) ? p.f : 0f;
        public void SetInteger(string name, int value) => Get(StringToHash(name), AnimatorControllerParameterType.Int, name).i = value;
        public void SetInteger(int id, int value) => Get(id, AnimatorControllerParameterType.Int, null).i = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => m_params.TryGetValue(id, out var p) ? p.i : 0;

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
        LayerState Layer(int i)
        {
            if (i < 0) throw new ArgumentOutOfRangeException(nameof(i));
            while (m_layers.Count <= i) m_layers.Add(new LayerState { name = "Layer " + m_layers.Count });
            return m_layers[i];
        }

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
        public void Play(string stateName, int layer, float normalizedTime) { int s = ShortHash(stateName, out var p); Enter(layer, s, p, normalizedTime); }
        public void Play(int stateNameHash) => Play(stateNameHash, -1, float.NegativeInfinity);
        public void Play(int stateNameHash, int layer, float normalizedTime) => Enter(layer, stateNameHash, stateNameHash, normalizedTime);
        /// <summary>
        /// This stub jumps straight to the new state from its start, with no blend over
        /// fixedTransitionDuration, unlike Unity, which cross-fades.
        /// </summary>
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer) => Play(stateName, layer, 0f);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (layerIndex < 0 || layerIndex >= m_layers.Count) return default;
            var l = m_layers[layerIndex];
            if (!l.has) return new AnimatorStateInfo { m_length = 1f, m_speed = speed };
            float nt = (Now - l.start) * speed / (l.length > 0f ? l.length : 1f);
            return new AnimatorStateInfo { m_name = l.state, m_path = l.path, m_tag = l.tag, m_normalizedTime = nt, m_length = l.length, m_speed = speed };
        }
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            if (layerIndex < 0 || layerIndex >= m_layers.Count || m_controller == null) return new AnimatorClipInfo[0];
            var l = m_layers[layerIndex];
            foreach (var c in m_controller.animationClips) if (c != null && StringToHash(c.name) == l.state) return new[] { new AnimatorClipInfo { m_clip = c, m_weight = 1f } };
            return new AnimatorClipInfo[0];
        }

        // Advances this animator's clock by deltaTime (seconds), as a manual update does.
        public void Update(float deltaTime)
        {
            // This stub only shifts each layer's start time back so normalized time moves forward,
            // unlike Unity, which also evaluates the animator, so no transitions or state changes
            // happen here.
            foreach (var l in m_layers) l.start -= deltaTime;
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}
