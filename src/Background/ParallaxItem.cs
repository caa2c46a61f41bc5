using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceGame.Entities;

namespace SpaceGame.Background
{
    /// <summary>
    /// A sprite on a parallax layer, placed in screen pixels: X and Y are its centre. Distance runs
    /// from 0, nearest, to 1, farthest.
    /// </summary>
    abstract class ParallaxItem
    {
        protected Texture2D _texture;
        protected Rectangle _spriteBounds;
        protected float _scale;
        protected Vector2 _startingOffset = Vector2.Zero;

        private float _x;
        private float _y;
        private float _distance;
        private Rectangle _overlayBounds;

        public bool isFlipped = false;

        public ParallaxItem(float x, float y, Texture2D texture, Rectangle spriteBounds, float scale)
        {
            _x = x;
            _y = y;
            _texture = texture;
            _spriteBounds = spriteBounds;
            _scale = scale;
        }

        public abstract void Update(GameTime gameTime, Map map, Entity targetEntity, Vector2 screenGameFieldPosition, float offsetY);

        public abstract void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Color tintColor);

        public float X
        {
            get { return _x; }
            set { _x = value; }
        }

        public float Y
        {
            get { return _y; }
            set { _y = value; }
        }

        public float Distance
        {
            get { return _distance; }
            set { _distance = value; }
        }

        /// <summary>
        /// Unscaled size of the sprite.
        /// </summary>
        public int Width
        {
            get { return _spriteBounds.Width; }
        }

        public int Height
        {
            get { return _spriteBounds.Height; }
        }

        /// <summary>
        /// Region of the same texture drawn over the sprite as a tint layer.
        /// </summary>
        public Rectangle OverlayBounds
        {
            get { return _overlayBounds; }
            set { _overlayBounds = value; }
        }
    }
}
