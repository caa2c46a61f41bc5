/*
 * Manages ProjectMercury particle effects on four layers that share one renderer: world-space main
 * and under layers drawn with a camera translation, and under-screen and screen layers drawn
 * without one. Initialize must run before anything else because it creates the managers. Each
 * added effect has its emitter textures loaded through ContentHandler and is Initialised before it
 * joins a manager. Caching preloads several instances of one content path, registers them with a
 * layer straight away, and hands them out by path; screen-layer caches live in their own
 * dictionary, and CleanUp empties the managers and both dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProjectMercury;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SpaceGame.Particles
{
    class ParticleHandler
    {
        private static ParticleEffectManager _effectManager;
        private static ParticleEffectManager _effectManagerUnderScreen;
        private static ParticleEffectManager _effectManagerUnder;
        private static ParticleEffectManager _effectManagerScreen;
        private static SGParticleRenderer _particleRenderer;
        /// <summary>
        /// Handed out round-robin by GetSpitterPatch; the index starts at -1 so the first call
        /// returns element 0.
        /// </summary>
        private static List<ParticleEffect> _spitterPatches = new List<ParticleEffect>();
        private static int _spitterPatchCount = -1;

        /// <summary>
        /// Keyed by content path; Dictionary.Add throws ArgumentException if a path is cached twice
        /// into the same dictionary before CleanUp. The main, under and under-screen caches all
        /// share this one.
        /// </summary>
        private static Dictionary<string, ParticleEffectCache> _particleEffectCacheDict = new Dictionary<string, ParticleEffectCache>();
        private static Dictionary<string, ParticleEffectCache> _particleEffectScreenCacheDict = new Dictionary<string, ParticleEffectCache>();

        public static void Initialize(GraphicsDeviceManager graphics, Microsoft.Xna.Framework.Content.ContentManager content)
        {
            _particleRenderer = new SGParticleRenderer(graphics);
            _particleRenderer.LoadContent(content);
            _effectManager = new ParticleEffectManager(_particleRenderer);
            _effectManagerUnderScreen = new ParticleEffectManager(_particleRenderer);
            _effectManagerUnder = new ParticleEffectManager(_particleRenderer);
            _effectManagerScreen = new ParticleEffectManager(_particleRenderer);
        }

        /// <summary>
        /// Advances all four layers by the frame's elapsed seconds.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            _effectManager.Update((float)gameTime.ElapsedGameTime.TotalSeconds, true);
            _effectManagerUnderScreen.Update((float)gameTime.ElapsedGameTime.TotalSeconds, true);
            _effectManagerUnder.Update((float)gameTime.ElapsedGameTime.TotalSeconds, true);
            _effectManagerScreen.Update((float)gameTime.ElapsedGameTime.TotalSeconds, true);
        }

        /// <summary>
        /// The renderer and _spitterPatches are left as they are.
        /// </summary>
        public static void CleanUp()
        {
            _effectManager.Clear();
            _effectManagerUnder.Clear();
            _effectManagerScreen.Clear();
            _effectManagerUnderScreen.Clear();
            _particleEffectCacheDict.Clear();
            _particleEffectScreenCacheDict.Clear();
        }

        /// <summary>
        /// Identity transform: particle positions on this layer are already screen coordinates.
        /// </summary>
        public static void DrawUnderScreen(Vector2 screenGameFieldPosition)
        {
            for (int i = 0; i < _effectManagerUnderScreen.Count; i++)
            {
                Matrix renderTransform = Matrix.Identity;
                for (int j = 0; j < _effectManagerUnderScreen[i].Count; j++)
                {
                    _effectManagerUnderScreen.Renderer.RenderEmitter(_effectManagerUnderScreen[i][j], ref renderTransform);
                }

            }
        }

        /// <summary>
        /// The translation by the negative camera position maps world to screen; a particle at
        /// (500,300) with screenGameFieldPosition (400,200) renders at (100,100).
        /// </summary>
        public static void DrawUnder(Vector2 screenGameFieldPosition)
        {
            for (int i = 0; i < _effectManagerUnder.Count; i++)
            {
                Matrix renderTransform = Matrix.Identity * Matrix.CreateTranslation(-screenGameFieldPosition.X, -screenGameFieldPosition.Y, 0);
                for (int j = 0; j < _effectManagerUnder[i].Count; j++)
                {
                    _effectManagerUnder.Renderer.RenderEmitter(_effectManagerUnder[i][j], ref renderTransform);
                }

            }
        }

        public static void Draw(Vector2 screenGameFieldPosition)
        {
            for (int i = 0; i < _effectManager.Count; i++)
            {
                Matrix renderTransform = Matrix.Identity * Matrix.CreateTranslation(-screenGameFieldPosition.X, -screenGameFieldPosition.Y, 0);
                for (int j = 0; j < _effectManager[i].Count; j++)
                {
                    _effectManager.Renderer.RenderEmitter(_effectManager[i][j], ref renderTransform);
                }
                     
           }
        }

        /// <summary>
        /// Draws through the static RenderEmitterScreen with the caller's SpriteBatch instead of
        /// the manager's renderer.
        /// </summary>
        public static void DrawScreen(SpriteBatch spriteBatch)
        {
            for (int i = 0; i < _effectManagerScreen.Count; i++)
            {
                Matrix renderTransform = Matrix.Identity;
                for (int j = 0; j < _effectManagerScreen[i].Count; j++)
                {
                    SGParticleRenderer.RenderEmitterScreen(spriteBatch, _effectManagerScreen[i][j], ref renderTransform);
                }

            }
        }

        /// <summary>
        /// Null is ignored. Each emitter's texture is loaded from "ParticleEffects/particles/" plus
        /// its asset name before Initialise; the four Add methods differ only in the target
        /// manager.
        /// </summary>
        public static void AddEffect(ParticleEffect effect)
        {
            if (effect != null)
            {
                foreach (var emitter in effect)
                {
                    emitter.ParticleTexture = ContentHandler.GetTexture("ParticleEffects/particles/" + emitter.ParticleTextureAssetName);                    
                }
                effect.Initialise();
                _effectManager.Add(effect);
            }
        }

        public static void AddEffectUnderScreen(ParticleEffect effect)
        {
            if (effect != null)
            {
                foreach (var emitter in effect)
                {
                    emitter.ParticleTexture = ContentHandler.GetTexture("ParticleEffects/particles/" + emitter.ParticleTextureAssetName);
                }
                effect.Initialise();
                _effectManagerUnderScreen.Add(effect);
            }
        }

        public static void AddEffectUnder(ParticleEffect effect)
        {
            if (effect != null)
            {
                foreach (var emitter in effect)
                {
                    emitter.ParticleTexture = ContentHandler.GetTexture("ParticleEffects/particles/" + emitter.ParticleTextureAssetName);
                }
                effect.Initialise();
                _effectManagerUnder.Add(effect);
            }
        }

        public static void AddEffectScreen(ParticleEffect effect)
        {
            if (effect != null)
            {
                foreach (var emitter in effect)
                {
                    emitter.ParticleTexture = ContentHandler.GetTexture("ParticleEffects/particles/" + emitter.ParticleTextureAssetName);
                }
                effect.Initialise();
                _effectManagerScreen.Add(effect);
            }
        }

        /// <summary>
        /// Only removes from the main layer; RemoveEffectUnder covers the under layer.
        /// </summary>
        public static void RemoveEffect(ParticleEffect effect)
        {
            _effectManager.Remove(effect);
        }

        public static void RemoveEffectUnder(ParticleEffect effect)
        {
            _effectManagerUnder.Remove(effect);
        }

        /// <summary>
        /// Loads numCached separate instances, and each joins the main layer immediately, so pooled
        /// effects are updated and drawn as they are added. A numCached of 0 registers an empty
        /// cache.
        /// </summary>
        public static void CacheParticleEffect(string path, int numCached)
        {
            ParticleEffectCache cache = new ParticleEffectCache();
            for (int i = 0; i < numCached; i++)
            {
                ParticleEffect effect = ContentHandler.getParticleEffect(path);
                cache.AddParticleEffect(effect);
                AddEffect(effect);
            }
            _particleEffectCacheDict.Add(path, cache);
        }

        public static void CacheParticleEffectUnderScreen(string path, int numCached)
        {
            ParticleEffectCache cache = new ParticleEffectCache();
            for (int i = 0; i < numCached; i++)
            {
                ParticleEffect effect = ContentHandler.getParticleEffect(path);
                cache.AddParticleEffect(effect);
                AddEffectUnderScreen(effect);
            }
            _particleEffectCacheDict.Add(path, cache);
        }

        public static void CacheParticleEffectUnder(string path, int numCached)
        {
            ParticleEffectCache cache = new ParticleEffectCache();
            for (int i = 0; i < numCached; i++)
            {
                ParticleEffect effect = ContentHandler.getParticleEffect(path);
                cache.AddParticleEffect(effect);
                AddEffectUnder(effect);
            }
            _particleEffectCacheDict.Add(path, cache);
        }

        public static void CacheParticleEffectScreen(string path, int numCached)
        {
            ParticleEffectCache cache = new ParticleEffectCache();
            for (int i = 0; i < numCached; i++)
            {
                ParticleEffect effect = ContentHandler.getParticleEffect(path);
                cache.AddParticleEffect(effect);
                AddEffectScreen(effect);
            }
            _particleEffectScreenCacheDict.Add(path, cache);
        }

        /// <summary>
        /// Returns null for a path that was never cached; otherwise the cache chooses which
        /// instance to return.
        /// </summary>
        public static ParticleEffect GetNextCachedParticleEffectInstance(string path)
        {
            if (_particleEffectCacheDict.ContainsKey(path))
            {
                return _particleEffectCacheDict[path].GetNextCachedParticleEffectInstance();
            }
            else
            {
                return null;
            }
        }

        public static ParticleEffect GetNextCachedParticleEffectScreenInstance(string path)
        {
            if (_particleEffectScreenCacheDict.ContainsKey(path))
            {
                return _particleEffectScreenCacheDict[path].GetNextCachedParticleEffectInstance();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Example: with 3 patches, calls return 0, 1, 2, 0. With an empty list the index resets to
        /// 0 and the list indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public static ParticleEffect GetSpitterPatch()
        {
            _spitterPatchCount++;
            if (_spitterPatchCount >= _spitterPatches.Count)
            {
                _spitterPatchCount = 0;
            }
            return (_spitterPatches[_spitterPatchCount]);
        }

        /// <summary>
        /// Setters replace the manager that Update, the Draw methods and the Add methods use.
        /// </summary>
        public static ParticleEffectManager EffectManager
        {
            get { return ParticleHandler._effectManager; }
            set { ParticleHandler._effectManager = value; }
        }

        public static ParticleEffectManager EffectManagerUnder
        {
            get { return ParticleHandler._effectManagerUnderScreen; }
            set { ParticleHandler._effectManagerUnderScreen = value; }
        }

        public static ParticleEffectManager EffectManagerScreen
        {
            get { return ParticleHandler._effectManagerScreen; }
            set { ParticleHandler._effectManagerScreen = value; }
        }
    }
}
