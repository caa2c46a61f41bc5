// Stand-in for the ProjectMercury particle engine (README, stubs/): a layer of particle effects
// that are updated together and drawn by one renderer.
using System.Collections.Generic;
using ProjectMercury.Renderers;

namespace ProjectMercury
{
    public class ParticleEffectManager
    {
        private List<ParticleEffect> _effects = new List<ParticleEffect>();

        public ParticleEffectManager(Renderer renderer)
        {
            Renderer = renderer;
        }

        /// <summary>
        /// The renderer that the manager's users draw its emitters with.
        /// </summary>
        public Renderer Renderer { get; private set; }

        public int Count
        {
            get { return _effects.Count; }
        }

        public ParticleEffect this[int index]
        {
            get { return _effects[index]; }
        }

        public void Add(ParticleEffect effect)
        {
            _effects.Add(effect);
        }

        public void Remove(ParticleEffect effect)
        {
            _effects.Remove(effect);
        }

        public void Clear()
        {
            _effects.Clear();
        }

        /// <summary>
        /// Advances every effect by the elapsed seconds. The game always passes true for
        /// updateAll; here every effect is always updated.
        /// </summary>
        public void Update(float elapsedSeconds, bool updateAll)
        {
            foreach (ParticleEffect effect in _effects)
            {
                effect.Update(elapsedSeconds);
            }
        }
    }
}
