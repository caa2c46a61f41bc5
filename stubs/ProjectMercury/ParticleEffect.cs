// Stand-in for the ProjectMercury particle engine (README, stubs/): a particle effect, the
// emitters that one trigger fires together.
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;

namespace ProjectMercury
{
    /// <summary>
    /// Loaded as content (ParticleEffectReader). The loaded instance is a template: users take a
    /// DeepCopy, set the textures, call Initialise and then Trigger and Update it.
    /// </summary>
    public class ParticleEffect : IEnumerable<Emitter>
    {
        private List<Emitter> _emitters = new List<Emitter>();

        public int Count
        {
            get { return _emitters.Count; }
        }

        public Emitter this[int index]
        {
            get { return _emitters[index]; }
        }

        internal void Add(Emitter emitter)
        {
            _emitters.Add(emitter);
        }

        public ParticleEffect DeepCopy()
        {
            ParticleEffect copy = new ParticleEffect();
            foreach (Emitter emitter in _emitters)
            {
                copy.Add(emitter.DeepCopy());
            }
            return copy;
        }

        /// <summary>
        /// Loads each emitter's texture by its asset name.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            foreach (Emitter emitter in _emitters)
            {
                if (!string.IsNullOrEmpty(emitter.ParticleTextureAssetName))
                {
                    emitter.ParticleTexture = content.Load<Texture2D>(emitter.ParticleTextureAssetName);
                }
            }
        }

        /// <summary>
        /// Makes room for each emitter's particles and drops any live ones.
        /// </summary>
        public void Initialise()
        {
            foreach (Emitter emitter in _emitters)
            {
                emitter.Initialise();
            }
        }

        /// <summary>
        /// Every emitter releases its particles at the position, in world coordinates.
        /// </summary>
        public void Trigger(Vector2 position)
        {
            foreach (Emitter emitter in _emitters)
            {
                emitter.Trigger(position);
            }
        }

        public void Update(float elapsedSeconds)
        {
            foreach (Emitter emitter in _emitters)
            {
                emitter.Update(elapsedSeconds);
            }
        }

        public IEnumerator<Emitter> GetEnumerator()
        {
            return _emitters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
