using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceGame.Background.ParallaxNew;
using SpaceGame.Entities;

namespace SpaceGame.Background
{
    /// <summary>
    /// The sky behind a map: celestial objects turning about _rotationOrigin, a star field inside
    /// _fullStarBounds and the parallax terrain. Each world type has its own; the content is loaded
    /// on construction, the objects are made by Generate.
    /// </summary>
    abstract class ParallaxMap
    {
        protected Map _map;
        public Vector2 _offset = Vector2.Zero;

        protected Vector2 _rotationOrigin;
        protected Rectangle _fullStarBounds;

        // Map reads the celestial objects to work out the daylight.
        public List<CelestialObject> _celestialObjects = new List<CelestialObject>();
        protected List<ParallaxBackgroundObject> _parallaxTerrain = new List<ParallaxBackgroundObject>();

        public ParallaxMap(Map map)
        {
            _map = map;
            LoadContent();
        }

        protected abstract void LoadContent();

        public abstract void Update(GameTime gameTime, Entity targetEntity, Vector2 screenGameFieldPosition);

        public abstract void Generate();

        public abstract void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Color tintColor, float worldRotationDeg, RenderTarget2D curRenderTarget);

        /// <summary>
        /// The colour the screen is cleared to behind the sky; space is black.
        /// </summary>
        public virtual Color GetBackgroundColor()
        {
            return Color.Black;
        }

        /// <summary>
        /// The sky gradient, if the map has one.
        /// </summary>
        public virtual void DrawBackground(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, float alpha)
        {
        }

        /// <summary>
        /// Draws the parallax terrain, farthest first, in a batch of its own into the graphics'
        /// stencil target, which the game state lays over the sky once the map has drawn it.
        /// </summary>
        protected void DrawParallaxBackground(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Color tintColor, float worldRotationDeg)
        {
            GraphicsDevice device = SpaceGame.GetGraphicsDevice();
            device.SetRenderTarget(Graphics.StencilRenderTarget);
            device.Clear(Color.Transparent);
            spriteBatch.Begin();
            foreach (ParallaxBackgroundObject pbo in _parallaxTerrain)
            {
                pbo.Draw(spriteBatch, screenGameFieldPosition, tintColor);
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Turns every celestial object on by the given time at once.
        /// </summary>
        public void SkipTimeForward(float timeMS)
        {
            foreach (CelestialObject celestialObject in _celestialObjects)
            {
                celestialObject.SkipTimeForward(timeMS, _rotationOrigin, _map);
            }
        }

        /// <summary>
        /// Fits the sky to a new screen size: the rotation origin stays at the bottom centre, the
        /// star field at twice the longer side, and the celestial objects keep their place and size
        /// relative to the screen.
        /// </summary>
        public void ChangeResolution(int width, int height)
        {
            float oldWidth = _rotationOrigin.X * 2;
            float oldHeight = _rotationOrigin.Y;

            _rotationOrigin = new Vector2(width * 0.5f, height);

            int max = Math.Max(width, height) * 2;
            _fullStarBounds = new Rectangle(0, 0, max, max);

            // Nothing generated yet: there is nothing to move.
            if (oldWidth <= 0 || oldHeight <= 0)
            {
                return;
            }

            Vector2 ratio = new Vector2(width / oldWidth, height / oldHeight);
            foreach (CelestialObject celestialObject in _celestialObjects)
            {
                celestialObject.StartPosition *= ratio;
                celestialObject.Position *= ratio;
                celestialObject.Scale *= ratio.X;
            }
        }
    }
}
