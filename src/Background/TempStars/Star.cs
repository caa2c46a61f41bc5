/*
 * A background star that drifts by a fixed velocity on each Update and draws its whole texture at
 * its own scale. Once it passes the right edge it wraps back by one screen width.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Particles;

namespace SpaceGame.Background.TempStars
{
    class Star
    {
        Texture2D _texture;
        Vector2 _position;
        float _scale;
        Vector2 _velocity;

        /// <summary>
        /// Set to 1 and never changed here, so stars draw fully opaque.
        /// </summary>
        float _alpha = 1;

        public Star(Texture2D texture, Vector2 position, float scale, Vector2 velocity)
        {
            _texture = texture;
            _position = position;
            _scale = scale;
            _velocity = velocity;
        }

        public void Update()
        {
            _position += _velocity;
            // Only the right edge wraps. A star at X 1290 on a 1280-wide screen moves to 10, while
            // Y is never wrapped.
            if (_position.X > SpaceGame.SCREEN_WIDTH)
            {
                _position.X -= SpaceGame.SCREEN_WIDTH;
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(_texture, _position, new Rectangle(0, 0, _texture.Width, _texture.Height), Color.White * _alpha, 0, new Vector2(0, 0), _scale, SpriteEffects.None, 0);
        }
    }
}
