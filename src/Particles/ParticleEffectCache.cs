/*
 * Keeps a list of prebuilt particle effects and hands them out in round-robin order, so repeated
 * requests reuse the same instances instead of creating new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ProjectMercury.Emitters;

namespace SpaceGame.Particles
{
    class ParticleEffectCache
    {
        private int _curCachedParticleEffectIndex = 0;
        private List<ProjectMercury.ParticleEffect> _cachedParticleEffects = new List<ProjectMercury.ParticleEffect>();

        #region constructor
        public ParticleEffectCache()
        {

        }
        #endregion

        #region methods
        public void AddParticleEffect(ProjectMercury.ParticleEffect particleEffect)
        {
            _cachedParticleEffects.Add(particleEffect);
        }

        public ProjectMercury.ParticleEffect GetNextCachedParticleEffectInstance()
        {
            // At least one effect must be added first, or the List indexer throws. With three
            // effects, calls return indices 0, 1, 2, 0, …, so an instance can be handed out again
            // while still running.
            ProjectMercury.ParticleEffect curCachedParticle = _cachedParticleEffects[_curCachedParticleEffectIndex];

            _curCachedParticleEffectIndex++;
            if (_curCachedParticleEffectIndex >= _cachedParticleEffects.Count())
            {
                _curCachedParticleEffectIndex = 0;
            }
            return curCachedParticle;
        }
        #endregion
    }
}
