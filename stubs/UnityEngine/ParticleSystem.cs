// Stand-in for Unity's UnityEngine.ParticleSystem (plain: modules as data, Emit counts particles, nothing simulated; see README).
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxGradient
        {
            /// <summary>
            /// The color is dropped here; Unity keeps it as the gradient's color.
            /// </summary>
            public MinMaxGradient(Color color) { }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct EmitParams
        {
            public Vector3 velocity;
            public float startLifetime;
        }

        // Writes go to the owning system, as Unity's module structs do.
        public struct MainModule
        {
            readonly ParticleSystem m_ps;
            internal MainModule(ParticleSystem ps) { m_ps = ps; }
            public bool playOnAwake { get => m_ps.m_playOnAwake; set => m_ps.m_playOnAwake = value; }
            public float simulationSpeed { get => m_ps.m_simulationSpeed; set => m_ps.m_simulationSpeed = value; }
            public MinMaxGradient startColor { get => m_ps.m_startColor; set => m_ps.m_startColor = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_ps;
            internal EmissionModule(ParticleSystem ps) { m_ps = ps; }
            public bool enabled { get => m_ps.m_emissionEnabled; set => m_ps.m_emissionEnabled = value; }
        }

        int m_particleCount;
        int m_emittedTotal;
        bool m_playOnAwake = true;
        float m_simulationSpeed = 1f;
        MinMaxGradient m_startColor = new MinMaxGradient(Color.white);
        int m_maxParticles = 1000;
        bool m_emissionEnabled = true;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        // Stand-in extra: every particle emitted since creation (Emit calls), for hosts and tests.
        public int emittedTotal => m_emittedTotal;

        public void Play() => Play(true);
        /// <summary>
        /// Does nothing to this system itself; Unity's Play starts it, then its children if asked.
        /// </summary>
        public void Play(bool withChildren) { ForChildren(withChildren, ps => ps.Play(false)); }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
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
        /// <summary>
        /// emitParams is ignored here; Unity applies its set values to the emitted particles.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) => Emit(count);

        void ForChildren(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren) return;
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
                if (ps != this) action(ps);
        }
    }
}
