// Stand-in for Unity's UnityEngine.ParticleSystem (plain: modules as data, Emit counts particles, nothing simulated; see README).
using System;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin;
            public float constantMax;
            public AnimationCurve curve;
            public float curveMultiplier;

            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constant; constantMax = constant; curve = null; curveMultiplier = 1f; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curve = null; curveMultiplier = 1f; }
            public float constant { get => constantMax; set { constantMin = value; constantMax = value; } }
            public float Evaluate(float time) => mode == ParticleSystemCurveMode.Curve && curve != null ? curve.Evaluate(time) * curveMultiplier : constantMax;
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode;
            public Color colorMin;
            public Color colorMax;

            public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; colorMin = color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public Color color { get => colorMax; set { colorMin = value; colorMax = value; } }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct EmitParams
        {
            public Vector3 position;
            public Vector3 velocity;
            public float startLifetime;
            public float startSize;
            public bool applyShapeToPosition;
        }

        // Writes go to the owning system, as Unity's module structs do.
        public struct MainModule
        {
            readonly ParticleSystem m_ps;
            internal MainModule(ParticleSystem ps) { m_ps = ps; }
            public float duration { get => m_ps.m_duration; set => m_ps.m_duration = value; }
            public bool loop { get => m_ps.m_loop; set => m_ps.m_loop = value; }
            public bool playOnAwake { get => m_ps.m_playOnAwake; set => m_ps.m_playOnAwake = value; }
            public float simulationSpeed { get => m_ps.m_simulationSpeed; set => m_ps.m_simulationSpeed = value; }
            public MinMaxGradient startColor { get => m_ps.m_startColor; set => m_ps.m_startColor = value; }
            public MinMaxCurve startSize { get => m_ps.m_startSize; set => m_ps.m_startSize = value; }
            public MinMaxCurve startSpeed { get => m_ps.m_startSpeed; set => m_ps.m_startSpeed = value; }
            public MinMaxCurve startLifetime { get => m_ps.m_startLifetime; set => m_ps.m_startLifetime = value; }
            public int maxParticles { get => m_ps.m_maxParticles; set => m_ps.m_maxParticles = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_ps;
            internal EmissionModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get => m_ps.m_emissionEnabled; set => m_ps.m_emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => m_ps.m_rateOverTime; set => m_ps.m_rateOverTime = value; }
        }

        // Not started (plays if playOnAwake), playing, paused or stopped.
        enum State { Initial, Playing, Paused, Stopped }

        State m_state;
        int m_particleCount;
        int m_emittedTotal;
        float m_duration = 5f;
        bool m_loop = true;
        bool m_playOnAwake = true;
        float m_simulationSpeed = 1f;
        MinMaxGradient m_startColor = new MinMaxGradient(Color.white);
        MinMaxCurve m_startSize = new MinMaxCurve(1f);
        MinMaxCurve m_startSpeed = new MinMaxCurve(5f);
        MinMaxCurve m_startLifetime = new MinMaxCurve(5f);
        int m_maxParticles = 1000;
        bool m_emissionEnabled = true;
        MinMaxCurve m_rateOverTime = new MinMaxCurve(10f);

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public bool isPlaying => m_state == State.Playing || (m_state == State.Initial && m_playOnAwake);
        public bool isPaused => m_state == State.Paused;
        public bool isStopped => !isPlaying && !isPaused;
        public bool isEmitting => isPlaying && m_emissionEnabled;
        public int particleCount => m_particleCount;
        // Stand-in extra: every particle emitted since creation (Emit calls), for hosts and tests.
        public int emittedTotal => m_emittedTotal;

        public void Play() => Play(true);
        public void Play(bool withChildren) { m_state = State.Playing; ForChildren(withChildren, ps => ps.Play(false)); }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { m_state = State.Paused; ForChildren(withChildren, ps => ps.Pause(false)); }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            m_state = State.Stopped;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) m_particleCount = 0;
            ForChildren(withChildren, ps => ps.Stop(false, stopBehavior));
        }
        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { m_particleCount = 0; ForChildren(withChildren, ps => ps.Clear(false)); }

        public void Emit(int count)
        {
            if (count <= 0) return;
            m_emittedTotal += count;
            m_particleCount = Math.Min(m_maxParticles, m_particleCount + count);
        }
        public void Emit(EmitParams emitParams, int count) => Emit(count);

        void ForChildren(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren) return;
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
                if (ps != this) action(ps);
        }
    }
}
