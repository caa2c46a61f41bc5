using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.States
{
    /// <summary>
    /// One screen of the game. SpaceGame.SetState runs Initialize, LoadContent and Start on the new
    /// state, after End and Dispose on the old one; Update and Draw run once a frame in between.
    /// Every step does nothing here, so a state overrides only what it needs.
    /// </summary>
    abstract class State
    {
        public virtual void Initialize(GraphicsDevice graphicsDevice, GameWindow gameWindow)
        {
        }

        public virtual void LoadContent(GraphicsDevice graphicsDevice)
        {
        }

        public virtual void Dispose()
        {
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
