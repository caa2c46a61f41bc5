/*
 * Draws a flat background sprite at a fixed world position, shifted by the camera offset, centered
 * on its texture and at half size; its Update does nothing, so it never changes after
 * construction.
 */
using SpaceGame.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Background
{
    class TreeLineFlora
    {
        private Texture2D _texture;
        private Vector2 _position;

        public TreeLineFlora(Texture2D texture, Vector2 position)
        {
            _texture = texture;
            _position = position;
        }

        public void Update(GameTime gameTime)
        {
        }

        public void Draw(SpriteBatch spriteBatch,Vector2 screenGameFieldPosition)
        {
            // Subtracting screenGameFieldPosition turns the world position into a screen position,
            // and the origin puts the texture's center on that point: a 200x100 texture is drawn
            // 100x50 around _position.
            spriteBatch.Draw(_texture, _position - screenGameFieldPosition, _texture.Bounds, Color.White, 0, new Vector2(_texture.Width / 2, _texture.Height/2), 0.5f, SpriteEffects.None, 0.0f);
        }
    }
}
