using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame
{
    /// <summary>
    /// A short-lived animation fixed to a world spot. The sprite sheet is one row of equal frames
    /// that loop at frameTime seconds each; the decal fades out over its lifetime in seconds and
    /// then is dead, and the map drops it.
    /// </summary>
    class AnimatedDecal
    {
        public bool _isDead = false;

        private Vector2 _globalPosition;
        private Texture2D _texture;
        private int _frameCount;
        private float _frameTime;
        private float _lifeTime;
        private float _curTime;

        /// <param name="x">Global X of the decal's centre.</param>
        /// <param name="y">Global Y of the decal's centre.</param>
        /// <param name="texturePath">Sprite sheet with the frames side by side.</param>
        /// <param name="frameCount">Number of frames in the sheet.</param>
        /// <param name="frameTime">Seconds each frame shows.</param>
        /// <param name="lifeTime">Seconds until the decal is dead.</param>
        public AnimatedDecal(float x, float y, string texturePath, int frameCount, float frameTime, float lifeTime)
        {
            _globalPosition = new Vector2(x, y);
            _texture = ContentHandler.GetTexture(texturePath);
            _frameCount = frameCount;
            _frameTime = frameTime;
            _lifeTime = lifeTime;
        }

        public void Update(GameTime gameTime, Map map)
        {
            _curTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (_curTime >= _lifeTime)
            {
                _isDead = true;
            }
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition)
        {
            if (_isDead)
            {
                return;
            }
            int frameWidth = _texture.Width / _frameCount;
            // Frame index from the time lived, e.g. 0.12 s at 0.05 s a frame is frame 2.
            int frame = (int)(_curTime / _frameTime) % _frameCount;
            Rectangle frameBounds = new Rectangle(frame * frameWidth, 0, frameWidth, _texture.Height);
            float alpha = 1f - _curTime / _lifeTime;

            spriteBatch.Draw(_texture, _globalPosition - screenGameFieldPosition, frameBounds, Color.White * alpha, 0f,
                new Vector2(frameWidth / 2f, _texture.Height / 2f), 1f, SpriteEffects.None, 0f);
        }
    }
}
