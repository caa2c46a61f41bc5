using System;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Renderers;
using SpaceGame.Utils;

namespace SpaceGame.Particles
{
    /// <summary>
    /// A simple test renderer that can be used to display Mercury particle effects.
    /// </summary>
    public class SGParticleRenderer : Renderer
    {
        SpriteBatch _batch;

        /// <summary>
        /// A null parent Renderer.
        /// </summary>
        public Renderer renderer; // this is a nub pointer used to keep things simple

        /// <summary>
        /// Creates a new SGParticleRenderer instance.
        /// </summary>
        public SGParticleRenderer(IGraphicsDeviceService gdm)
        {
            GraphicsDeviceService = gdm;
        }

        /// <summary>
        /// Gets or sets the renderer's non-premultiplied additive blend state.
        /// </summary>
        BlendState NonPremultipliedAdditive
        {
            get;
            set;
        }

        /// <summary>
        /// Loads the renderer content.
        /// </summary>
        /// <param name="content">The content manager from which to load.</param>
        public override void LoadContent(ContentManager content)
        {
            if (_batch == null) {
                if (GraphicsDeviceService != null) {
                    _batch = new SpriteBatch(GraphicsDeviceService.GraphicsDevice);
                } else {
                    throw (new NullReferenceException("GraphicsDeviceService got some null bits"));
                }
            }

            // Create a new non-premultiplied additive blend state.
            if (NonPremultipliedAdditive == null) {
                NonPremultipliedAdditive = new BlendState()
                {
                    AlphaBlendFunction = BlendFunction.Add,
                    AlphaDestinationBlend = Blend.One,
                    AlphaSourceBlend = Blend.SourceAlpha,
                    ColorBlendFunction = BlendFunction.Add,
                    ColorDestinationBlend = Blend.One,
                    ColorSourceBlend = Blend.SourceAlpha
                };
            }
        }

        /// <summary>
        /// Renders the specified emitter to the screen.
        /// </summary>
        /// <param name="emitter">A particle emitter.</param>
        public override void RenderEmitter(Emitter emitter, ref Matrix transform)
        {
            RenderEmitter(emitter, Vector2.Zero, ref transform);
        }

        /// <summary>
        /// Draws particles at their raw positions with no wrap correction or screen offset, using a
        /// caller-supplied sprite batch that must not already be begun.
        /// </summary>
        public static void RenderEmitterScreen(SpriteBatch spriteBatch, Emitter emitter, ref Matrix transform)
        {
            if (emitter.ParticleTexture == null || emitter.ActiveParticlesCount <= 0)
                return;

            // Light map emitters are skipped here and are never drawn by this renderer.
            if (emitter.BlendMode == EmitterBlendMode.LightMap) {
                return;
            }

            Rectangle rect = new Rectangle(0, 0, emitter.ParticleTexture.Width,
                emitter.ParticleTexture.Height);
            Vector2 origin = new Vector2(rect.Width / 2f, rect.Height / 2f);

            BlendState blendState = GetBlendState(emitter.BlendMode);

            spriteBatch.Begin(SpriteSortMode.Deferred, blendState, null, null, null, null, transform);

            for (int i = 0; i < emitter.ActiveParticlesCount; ++i) {
                Particle particle = emitter.Particles[i];
                // Particle scale is a size in pixels, so dividing by the texture width turns it
                // into a sprite scale factor.
                float scale = particle.Scale / emitter.ParticleTexture.Width;
                Color c = new Color(particle.Colour.X, particle.Colour.Y, particle.Colour.Z);
                float opacity = particle.Colour.W;

                //Don't draw particles if just spawned
                if (particle.Age < 0.001) {
                    continue;
                }

                // Draw the particle sprite
                spriteBatch.Draw(emitter.ParticleTexture, particle.Position, rect,
                    c * opacity, particle.Rotation, origin, scale, SpriteEffects.None, 0);
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Draws particles, shifting those near the world seam by one full world width so effects
        /// on the far side of the wrap appear beside the player.
        /// </summary>
        public void RenderEmitter(Emitter emitter, Vector2 screenOffset, ref Matrix transform)
        {
            // Check we actually have a particle texture, as there's no point trying to draw without one.
            if (emitter.ParticleTexture == null || emitter.ActiveParticlesCount <= 0)
                return;

            if (emitter.BlendMode == EmitterBlendMode.LightMap) {
                return;
            }

            // Calculate the source rectangle and the origin of the texture. This save doing this calculation for each
            // particle. This method assumes that all particles use the same texture. You could modify the Particle
            // class to contain a reference to the texture and origin, but newer graphics cards don't like it when they
            // have to change textures too often (plus it increases the memory footprint of the particle).
            Rectangle rect = new Rectangle(0, 0, emitter.ParticleTexture.Width, emitter.ParticleTexture.Height);
            Vector2 origin = new Vector2(rect.Width / 2f, rect.Height / 2f);

            // Ask the renderer to fetch an appriopriate blending state based on the emitter's blend mode.
            BlendState blendState = GetBlendState(emitter.BlendMode);

            // Call the sprite batch begin/end methods
            _batch.Begin(SpriteSortMode.Deferred, blendState, null, null, null, null, transform);

            // One point is reused for every particle to avoid creating a new one each time.
            IntPoint p = new IntPoint(0, 0);

            for (int i = 0; i < emitter.ActiveParticlesCount; ++i) {
                // Don't foget that the position given is the *centre* of the particle.
                Particle particle = emitter.Particles[i];

                // Chunk column of the particle, found by truncating its pixel position.
                p.X = (int)(particle.Position.X / Map.CHUNK_WIDTH);
                p.Y = (int)(particle.Position.Y / Map.CHUNK_HEIGHT);

                float posX = 0;

                // Particle in the last columns while the player is in the first ones: it is moved
                // one world width to the left. Example: with 40 columns and an offset of 2, a
                // particle in column 38 seen from column 1 is drawn on the left.
                if (p.X > SpaceGame._playerEntity._map.GetChunkCols() - Map.LOOP_EXTRA_CHUNK_OFFSET - 1 &&
                    SpaceGame._playerEntity.CurChunk.X < Map.LOOP_EXTRA_CHUNK_OFFSET) {
                    posX = -(SpaceGame._playerEntity._map.GetChunkCols() * Map.CHUNK_WIDTH);
                }
                // The opposite case: a particle near the start seen from near the end is moved one
                // world width to the right.
                if (p.X < Map.LOOP_EXTRA_CHUNK_OFFSET &&
                    SpaceGame._playerEntity.CurChunk.X > SpaceGame._playerEntity._map.GetChunkCols() - Map.LOOP_EXTRA_CHUNK_OFFSET - 1) {
                    posX = (SpaceGame._playerEntity._map.GetChunkCols() * Map.CHUNK_WIDTH);
                }

                Vector2 pos = new Vector2((posX + particle.Position.X) - screenOffset.X,
                    particle.Position.Y - screenOffset.Y);

                float scale = particle.Scale / emitter.ParticleTexture.Width;
                Color c = new Color(particle.Colour.X, particle.Colour.Y, particle.Colour.Z);
                float opacity = particle.Colour.W;

                //Don't draw particles if just spawned
                if (particle.Age < 0.001) {
                    continue;
                }

                // Draw the particle sprite
                _batch.Draw(emitter.ParticleTexture, pos, rect, c * opacity, particle.Rotation, origin, scale, SpriteEffects.None, 0);
            }

            // End the sprite batch
            _batch.End();
        }

        /// <summary>
        /// A very crude blend state mapping function which simply tries to match an emitter blend mode
        /// to one of XNA's default blend state objects. Ideally, you want your renderer to provide
        /// a smarter mapping, if possible.
        /// </summary>
        /// <param name="emitterBlendMode">The blend mode for which to fetch a matching blend state.</param>
        /// <returns></returns>
        static BlendState GetBlendState(EmitterBlendMode emitterBlendMode)
        {
            switch (emitterBlendMode) {
                case EmitterBlendMode.Alpha:
                    return BlendState.AlphaBlend;
                case EmitterBlendMode.Additive:
                    return BlendState.Additive;
                default:
                    // Only Alpha and Additive have a mapping; any other mode throws, so light map
                    // emitters must return early before this call.
                    throw new InvalidEnumArgumentException("emitterBlendMode", (int)emitterBlendMode, typeof(EmitterBlendMode));
            }
        }
    }
}
