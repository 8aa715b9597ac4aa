// Stand-in for Unity (UnityEngine): a particle system keeps its playing state and main-module values; no particles are simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// How Stop treats particles already emitted; numbered as in Unity.
    /// </summary>
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    /// <summary>
    /// Plays and stops, with its children by default. A non-looping system stops playing once its
    /// duration plus the particles' lifetime has passed in game time. The systems here are
    /// placeholders without authored data, so looping is off unless set (Unity's own default is on).
    /// </summary>
    public class ParticleSystem : Component
    {
        [SerializeField] private float m_Duration = 5f;
        [SerializeField] private bool m_Looping;
        [SerializeField] private MinMaxCurve m_StartLifetime = 5f;
        [SerializeField] private int m_MaxParticles = 1000;
        private bool playing;
        private float startedAt;

        public bool isPlaying => playing && (m_Looping || Time.time - startedAt < m_Duration + m_StartLifetime.constant);

        public MainModule main => new MainModule(this);

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.playing = true;
                system.startedAt = Time.time;
            }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

        /// <summary>
        /// Both behaviours end the play at once: no particles outlive it here.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.playing = false;
            }
        }

        /// <summary>
        /// Removes the emitted particles; none are kept, so the state is unchanged.
        /// </summary>
        public void Clear()
        {
        }

        private List<ParticleSystem> Systems(bool withChildren)
        {
            var systems = new List<ParticleSystem> { this };
            if (withChildren)
            {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
                {
                    if (child != this) systems.Add(child);
                }
            }
            return systems;
        }

        /// <summary>
        /// A value that Unity can also draw from a curve; here it is a constant.
        /// </summary>
        [Serializable]
        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant)
            {
                this.constant = constant;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>
        /// View on the system's main settings, as in Unity: writes go to the system.
        /// </summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxCurve startLifetime
            {
                get => system.m_StartLifetime;
                set => system.m_StartLifetime = value;
            }

            public int maxParticles
            {
                get => system.m_MaxParticles;
                set => system.m_MaxParticles = value;
            }
        }
    }
}
