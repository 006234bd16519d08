// Stand-in for the Unity engine particle system module: ParticleSystem (play state, emitted count, kept settings), its modules as views onto the system, MinMaxCurve, ParticleSystemRenderer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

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

        // Kept settings; the modules read and write these.
        internal sealed class Settings
        {
            public float duration = 5f, startDelay, simulationSpeed = 1f;
            public bool loop = true;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, gravityModifier = 0f;
            public int maxParticles = 1000;
            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = 10f;
        }

        internal readonly Settings s = new Settings();
        bool m_playing, m_paused, m_emitting;
        float m_time, m_lastSim;
        int m_emitted;

        IEnumerable<ParticleSystem> Targets(bool withChildren)
        {
            yield return this;
            if (withChildren) foreach (var c in GetComponentsInChildren<ParticleSystem>(true)) if (c != this) yield return c;
        }

        // Particle count: the kept emitted count, of which those older than the lifetime have died.
        void Advance()
        {
            // Advance is private and is called only from Pause and Stop, so the emitted count and
            // the play state do not change between those calls, unlike Unity, which simulates the
            // system every frame.
            if (!m_playing || m_paused) return;
            float now = Time.time;
            float dt = (now - m_lastSim) * s.simulationSpeed;
            m_lastSim = now;
            if (dt <= 0f) return;
            m_time += dt;
            if (!s.loop && m_time >= s.duration + s.startDelay) m_emitting = false;
            // The emitted amount is rounded on each step and the remainder is dropped. At a
            // rateOverTime of 10, a 0.04 s step adds round(0.4) = 0 particles. Unity instead
            // carries the fraction into the next frames.
            if (m_emitting && s.emissionEnabled) m_emitted = Math.Min(s.maxParticles, m_emitted + (int)Math.Round(s.rateOverTime.Evaluate(0f) * dt));
            float life = s.startLifetime.Evaluate(0f);
            if (!m_emitting && m_time >= (s.loop ? 0f : s.duration + s.startDelay) + life) { m_emitted = 0; if (!m_emitting) m_playing = false; }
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
        public void Simulate(float t, bool withChildren, bool restart) => Simulate(t, withChildren, restart, true);
        /// <summary>
        /// fixedTimeStep is ignored and the whole of t is added in one step, whereas Unity can step
        /// the simulation by the fixed delta time.
        /// </summary>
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
        [Obsolete] public float gravityModifier { get => s.gravityModifier.constantMax; set => s.gravityModifier = value; }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public struct MainModule
        {
            readonly ParticleSystem p; internal MainModule(ParticleSystem ps) { p = ps; }
            public MinMaxCurve startSize { get => p.s.startSize; set => p.s.startSize = value; }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem p; internal EmissionModule(ParticleSystem ps) { p = ps; }
            public bool enabled { get => p.s.emissionEnabled; set => p.s.emissionEnabled = value; }
        }
    }
}
