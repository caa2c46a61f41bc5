using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Particles;

namespace SpaceGame.States
{
    /// <summary>
    /// One screen of the game. SpaceGame.SetState runs Initialize, LoadContent and Start on the new
    /// state, after End and Dispose on the old one; Update and Draw run once a frame in between.
    /// Only Dispose does something here, so a state overrides only what it needs.
    /// </summary>
    abstract class State
    {
        public virtual void Initialize(GraphicsDevice graphicsDevice, GameWindow gameWindow)
        {
        }

        public virtual void LoadContent(GraphicsDevice graphicsDevice)
        {
        }

        /// <summary>
        /// Drops every particle effect and particle cache, so the next state can cache the same
        /// effects again.
        /// </summary>
        public virtual void Dispose()
        {
            ParticleHandler.CleanUp();
        }

        public virtual void Start()
        {
        }

        public virtual void End()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Called by SpaceGame.ChangeResolution after the back buffer has been resized.
        /// </summary>
        public virtual void ChangeResolution(int width, int height)
        {
        }
    }
}
