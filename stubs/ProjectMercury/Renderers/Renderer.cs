// Stand-in for the ProjectMercury particle engine (README, stubs/): the base of a particle
// renderer; the game's own kind (SpaceGame.Particles.SGParticleRenderer) draws through SpriteBatch.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;

namespace ProjectMercury.Renderers
{
    public abstract class Renderer
    {
        public IGraphicsDeviceService GraphicsDeviceService { get; set; }

        public abstract void LoadContent(ContentManager content);

        /// <summary>
        /// Draws the emitter's live particles with its texture and blend mode.
        /// </summary>
        public abstract void RenderEmitter(Emitter emitter, ref Matrix transform);
    }
}
