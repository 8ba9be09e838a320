// Stand-in for UnityEngine.ParticleSystem: it holds its play state and particle limit (a new system is stopped until Play); nothing is emitted.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        int maxParticlesValue = 1000;
        [NonSerialized] bool playing;

        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) => this.system = system;

            public int maxParticles
            {
                get => system.maxParticlesValue;
                set => system.maxParticlesValue = Mathf.Max(0, value);
            }
        }

        public MainModule main => new MainModule(this);

        public int maxParticles
        {
            get => maxParticlesValue;
            set => maxParticlesValue = Mathf.Max(0, value);
        }

        public bool isPlaying => playing;

        public void Play(bool withChildren = true) => ForEach(withChildren, p => p.playing = true);

        public void Stop(bool withChildren = true) => ForEach(withChildren, p => p.playing = false);

        // As Unity: the system is advanced by t seconds and left paused, until Play.
        public void Simulate(float t, bool withChildren = true, bool restart = true) => ForEach(withChildren, p => p.playing = false);

        void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren)
            {
                action(this);
                return;
            }
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
            {
                action(p);
            }
        }
    }
}
