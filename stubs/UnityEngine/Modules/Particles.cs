// Stand-in for the Unity engine particle system module: ParticleSystem (play state, emitted count, kept settings), its modules as views onto the system, MinMaxCurve/MinMaxGradient, ParticleSystemRenderer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12 }

    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax;
            public float curveMultiplier;
            public AnimationCurve curveMin, curveMax;
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; curveMultiplier = 1f; curveMin = curveMax = null; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; curveMin = curveMax = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { mode = ParticleSystemCurveMode.Curve; constantMin = constantMax = 0f; curveMultiplier = multiplier; curveMin = null; curveMax = curve; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) { mode = ParticleSystemCurveMode.TwoCurves; constantMin = constantMax = 0f; curveMultiplier = multiplier; curveMin = min; curveMax = max; }
            public float constant { get => constantMax; set { constantMin = constantMax = value; } }
            public AnimationCurve curve { get => curveMax; set => curveMax = value; }
            public float Evaluate(float time) => Evaluate(time, 1f);
            public float Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemCurveMode.Constant: return constantMax;
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve: return curveMax != null ? curveMax.Evaluate(time) * curveMultiplier : 0f;
                    default:
                        float a = curveMin != null ? curveMin.Evaluate(time) : 0f, b = curveMax != null ? curveMax.Evaluate(time) : 0f;
                        return Mathf.Lerp(a, b, lerpFactor) * curveMultiplier;
                }
            }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin, colorMax;
            public Gradient gradientMin, gradientMax;
            public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; gradientMin = gradientMax = null; }
            public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; gradientMin = gradientMax = null; }
            public MinMaxGradient(Gradient gradient) { mode = ParticleSystemGradientMode.Gradient; colorMin = colorMax = Color.white; gradientMin = null; gradientMax = gradient; }
            public Color color { get => colorMax; set { colorMin = colorMax = value; } }
            public Gradient gradient { get => gradientMax; set => gradientMax = value; }
            public Color Evaluate(float time) => Evaluate(time, 1f);
            public Color Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemGradientMode.Color: return colorMax;
                    case ParticleSystemGradientMode.TwoColors: return Color.Lerp(colorMin, colorMax, lerpFactor);
                    default: return gradientMax != null ? gradientMax.Evaluate(time) : colorMax;
                }
            }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        // Kept settings; the modules read and write these.
        internal sealed class Settings
        {
            public float duration = 5f, startDelay, simulationSpeed = 1f, gravity;
            public bool loop = true, playOnAwake = true, prewarm;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startRotation = 0f, gravityModifier = 0f, startDelayCurve = 0f;
            public MinMaxGradient startColor = Color.white;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public ParticleSystemStopBehavior stopAction;
            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = 10f, rateOverDistance = 0f;
            public bool shapeEnabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f, angle = 25f, arc = 360f;
            public Vector3 box = Vector3.one, shapePosition, shapeRotation, shapeScale = Vector3.one;
        }

        internal readonly Settings s = new Settings();
        bool m_playing, m_paused, m_emitting;
        float m_time, m_lastSim;
        int m_emitted;
        public uint randomSeed;
        public bool useAutoRandomSeed = true;

        IEnumerable<ParticleSystem> Targets(bool withChildren)
        {
            yield return this;
            if (withChildren) foreach (var c in GetComponentsInChildren<ParticleSystem>(true)) if (c != this) yield return c;
        }

        // Particle count: the kept emitted count, of which those older than the lifetime have died.
        void Advance()
        {
            if (!m_playing || m_paused) return;
            float now = Time.time;
            float dt = (now - m_lastSim) * s.simulationSpeed;
            m_lastSim = now;
            if (dt <= 0f) return;
            m_time += dt;
            if (!s.loop && m_time >= s.duration + s.startDelay) m_emitting = false;
            if (m_emitting && s.emissionEnabled) m_emitted = Math.Min(s.maxParticles, m_emitted + (int)Math.Round(s.rateOverTime.Evaluate(0f) * dt));
            float life = s.startLifetime.Evaluate(0f);
            if (!m_emitting && m_time >= (s.loop ? 0f : s.duration + s.startDelay) + life) { m_emitted = 0; if (!m_emitting) m_playing = false; }
        }

        public bool isPlaying { get { Advance(); return m_playing && !m_paused; } }
        public bool isPaused => m_paused;
        public bool isStopped => !m_playing && !m_paused;
        public bool isEmitting { get { Advance(); return m_emitting && m_playing && !m_paused; } }
        public int particleCount { get { Advance(); return m_emitted; } }
        public float time { get { Advance(); return m_time; } set => m_time = value; }
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren)
        {
            foreach (var p in Targets(withChildren)) { p.Advance(); if (p.m_playing || p.m_emitted > 0) return true; }
            return false;
        }

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var p in Targets(withChildren))
            {
                if (p.m_playing && !p.m_paused) continue;
                if (!p.m_paused) p.m_time = 0f;
                p.m_playing = true; p.m_paused = false; p.m_emitting = true; p.m_lastSim = Time.time;
            }
        }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { foreach (var p in Targets(withChildren)) { p.Advance(); if (p.m_playing) p.m_paused = true; } }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var p in Targets(withChildren))
            {
                p.Advance();
                p.m_emitting = false; p.m_paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear || p.m_emitted == 0) { p.m_emitted = 0; p.m_playing = false; }
            }
        }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (var p in Targets(withChildren)) p.m_emitted = 0; }
        public void Emit(int count) { m_emitted = Math.Min(s.maxParticles, m_emitted + Math.Max(0, count)); if (!m_playing) { m_playing = true; m_lastSim = Time.time; } }
        public void Simulate(float t) => Simulate(t, true, true, true);
        public void Simulate(float t, bool withChildren) => Simulate(t, withChildren, true, true);
        public void Simulate(float t, bool withChildren, bool restart) => Simulate(t, withChildren, restart, true);
        public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
        {
            foreach (var p in Targets(withChildren))
            {
                if (restart) { p.m_time = 0f; p.m_emitted = 0; p.m_emitting = true; }
                p.m_time += t;
                if (p.s.emissionEnabled && p.m_emitting) p.m_emitted = Math.Min(p.s.maxParticles, p.m_emitted + (int)Math.Round(p.s.rateOverTime.Evaluate(0f) * t));
                p.m_playing = true; p.m_paused = true; p.m_lastSim = Time.time;
            }
        }

        // Old (pre-module) properties.
        [Obsolete] public float startSize { get => s.startSize.constantMax; set => s.startSize = value; }
        [Obsolete] public float startSpeed { get => s.startSpeed.constantMax; set => s.startSpeed = value; }
        [Obsolete] public float startLifetime { get => s.startLifetime.constantMax; set => s.startLifetime = value; }
        [Obsolete] public float gravityModifier { get => s.gravityModifier.constantMax; set => s.gravityModifier = value; }
        [Obsolete] public Color startColor { get => s.startColor.colorMax; set => s.startColor = value; }
        [Obsolete] public float playbackSpeed { get => s.simulationSpeed; set => s.simulationSpeed = value; }
        [Obsolete] public bool loop { get => s.loop; set => s.loop = value; }
        [Obsolete] public float duration => s.duration;
        [Obsolete] public bool enableEmission { get => s.emissionEnabled; set => s.emissionEnabled = value; }
        [Obsolete] public float emissionRate { get => s.rateOverTime.constantMax; set => s.rateOverTime = value; }
        [Obsolete] public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public struct MainModule
        {
            readonly ParticleSystem p; internal MainModule(ParticleSystem ps) { p = ps; }
            public float duration { get => p.s.duration; set => p.s.duration = value; }
            public bool loop { get => p.s.loop; set => p.s.loop = value; }
            public bool prewarm { get => p.s.prewarm; set => p.s.prewarm = value; }
            public bool playOnAwake { get => p.s.playOnAwake; set => p.s.playOnAwake = value; }
            public MinMaxCurve startDelay { get => p.s.startDelayCurve; set { p.s.startDelayCurve = value; p.s.startDelay = value.constantMax; } }
            public MinMaxCurve startLifetime { get => p.s.startLifetime; set => p.s.startLifetime = value; }
            public MinMaxCurve startSpeed { get => p.s.startSpeed; set => p.s.startSpeed = value; }
            public MinMaxCurve startSize { get => p.s.startSize; set => p.s.startSize = value; }
            public MinMaxCurve startRotation { get => p.s.startRotation; set => p.s.startRotation = value; }
            public MinMaxGradient startColor { get => p.s.startColor; set => p.s.startColor = value; }
            public MinMaxCurve gravityModifier { get => p.s.gravityModifier; set => p.s.gravityModifier = value; }
            public float simulationSpeed { get => p.s.simulationSpeed; set => p.s.simulationSpeed = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => p.s.simulationSpace; set => p.s.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => p.s.scalingMode; set => p.s.scalingMode = value; }
            public int maxParticles { get => p.s.maxParticles; set => p.s.maxParticles = value; }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem p; internal EmissionModule(ParticleSystem ps) { p = ps; }
            public bool enabled { get => p.s.emissionEnabled; set => p.s.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => p.s.rateOverTime; set => p.s.rateOverTime = value; }
            public float rateOverTimeMultiplier { get => p.s.rateOverTime.constantMax; set => p.s.rateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => p.s.rateOverDistance; set => p.s.rateOverDistance = value; }
            [Obsolete] public MinMaxCurve rate { get => rateOverTime; set => rateOverTime = value; }
        }
        public struct ShapeModule
        {
            readonly ParticleSystem p; internal ShapeModule(ParticleSystem ps) { p = ps; }
            public bool enabled { get => p.s.shapeEnabled; set => p.s.shapeEnabled = value; }
            public ParticleSystemShapeType shapeType { get => p.s.shapeType; set => p.s.shapeType = value; }
            public float radius { get => p.s.radius; set => p.s.radius = value; }
            public float angle { get => p.s.angle; set => p.s.angle = value; }
            public float arc { get => p.s.arc; set => p.s.arc = value; }
            public Vector3 box { get => p.s.box; set => p.s.box = value; }
            public Vector3 position { get => p.s.shapePosition; set => p.s.shapePosition = value; }
            public Vector3 rotation { get => p.s.shapeRotation; set => p.s.shapeRotation = value; }
            public Vector3 scale { get => p.s.shapeScale; set => p.s.shapeScale = value; }
        }
    }
}
