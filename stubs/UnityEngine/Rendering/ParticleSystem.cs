// Stand-in for Unity's ParticleSystem: keeps whether it plays and the module values it is given; no particles exist.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        float m_StartSpeed = 5f;
        float m_StartSize = 1f;
        float m_RateOverTime = 10f;

        public bool isPlaying { get; private set; }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public void Play(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) ps.isPlaying = true;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var ps in Systems(withChildren)) ps.isPlaying = false;
        }

        /// <summary>Emits count particles at once; nothing is simulated here.</summary>
        public void Emit(int count) { }

        ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        /// <summary>A curve reduced to its constant, as the game sets it.</summary>
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        /// <summary>A view of the system's main settings: writes go to the system.</summary>
        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public MinMaxCurve startSpeed { get { return m_System.m_StartSpeed; } set { m_System.m_StartSpeed = value.constant; } }
            public MinMaxCurve startSize { get { return m_System.m_StartSize; } set { m_System.m_StartSize = value.constant; } }
        }

        /// <summary>A view of the system's emission settings: writes go to the system.</summary>
        public struct EmissionModule
        {
            readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            public MinMaxCurve rateOverTime { get { return m_System.m_RateOverTime; } set { m_System.m_RateOverTime = value.constant; } }
        }
    }
}
