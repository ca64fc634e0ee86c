using System.Collections.Generic;

namespace XnInSightFramework
{
    /// <summary>
    /// Holds every particle system; each registers itself when built.
    /// </summary>
    public class ParticleSystemManager
    {
        private static ParticleSystemManager Instance;

        private List<ParticleSystem> _systems = new List<ParticleSystem>();

        public static ParticleSystemManager GetInstance()
        {
            if (Instance == null)
                Instance = new ParticleSystemManager();
            return Instance;
        }

        private ParticleSystemManager() { }

        public void Add(ParticleSystem system)
        {
            _systems.Add(system);
        }

        public void Update(float dt)
        {
            foreach (ParticleSystem system in _systems)
                system.Update(dt);
        }

        public void Draw(AbstractCamera camera)
        {
            foreach (ParticleSystem system in _systems)
                system.Draw(camera);
        }

        /// <summary>
        /// Forgets every system and its particles; systems built later register anew.
        /// </summary>
        public void Clear()
        {
            foreach (ParticleSystem system in _systems)
                system.Clear();
            _systems.Clear();
        }
    }
}
