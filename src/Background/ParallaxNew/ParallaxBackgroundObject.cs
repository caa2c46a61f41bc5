using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Background.ParallaxNew
{
    /// <summary>
    /// A hill or mountain of the parallax terrain, with the debris that sits on it. It scrolls at
    /// _movementScale times the camera's speed, so smaller values look farther away, and loops
    /// over the map's width in pixels.
    /// </summary>
    class ParallaxBackgroundObject
    {
        private Texture2D _texture;
        private Rectangle _spriteBounds;
        private Vector2 _position;
        private float _scale;

        public float _movementScale;

        private float _offsetY;
        private float _loopWidth;

        private List<ParallaxBackgroundDebris> _debris = new List<ParallaxBackgroundDebris>();

        public ParallaxBackgroundObject(Texture2D texture, Rectangle spriteBounds, Vector2 position, float scale, float movementScale)
        {
            _texture = texture;
            _spriteBounds = spriteBounds;
            _position = position;
            _scale = scale;
            _movementScale = movementScale;
        }

        public void AddDebris(ParallaxBackgroundDebris debris)
        {
            _debris.Add(debris);
        }

        /// <summary>
        /// The layer's vertical shift follows the parallax offset, scaled like the horizontal
        /// scrolling.
        /// </summary>
        public void Update(GameTime gameTime, Map map, float parallaxOffsetY)
        {
            _offsetY = parallaxOffsetY * _movementScale;
            _loopWidth = map.GetNumCols() * Map.TILE_WIDTH;
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Color tintColor)
        {
            float scaledWidth = _spriteBounds.Width * _scale;
            float screenX = _position.X - screenGameFieldPosition.X * _movementScale;

            // Bring the object into the loop that starts just left of the screen.
            if (_loopWidth > 0)
            {
                screenX %= _loopWidth;
                if (screenX < -scaledWidth)
                {
                    screenX += _loopWidth;
                }
            }

            Vector2 screenPosition = new Vector2(screenX, _position.Y + _offsetY);

            spriteBatch.Draw(_texture, screenPosition, _spriteBounds, tintColor, 0f, Vector2.Zero, _scale, SpriteEffects.None, 0f);

            foreach (ParallaxBackgroundDebris debris in _debris)
            {
                debris.Draw(spriteBatch, screenPosition, tintColor);
            }
        }
    }
}
