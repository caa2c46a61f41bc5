using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Utils
{
    /// <summary>
    /// Static helpers for drawing text with the shared font and testing single texels of a texture.
    /// </summary>
    class GraphicsUtils
    {
        private static SpriteFont _spriteFont;

        /// <summary>
        /// Initializes the GraphicsUtils.
        /// </summary>
        public static void Initialize()
        {
            // Copies the font reference at call time, so this must run after ContentHandler has
            // loaded its font. Otherwise DrawString passes a null font.
            _spriteFont = ContentHandler._spriteFont;
        }

        /// <summary>
        /// Draws the specified text.
        /// </summary>
        /// <param name="message">The text.</param>
        /// <param name="position">The position.</param>
        /// <param name="color">The color.</param>
        public static void DrawString(SpriteBatch spriteBatch, string message, Vector2 position, Color color)
        {
            spriteBatch.DrawString(_spriteFont, message, position, color);
        }

        /// <summary>
        /// Checks if the given pixel is within the bounds of the texture.
        /// </summary>
        public static bool IsPixelWithinTextureBounds(Texture2D texture, int posX, int posY)
        {
            if (posX >= 0 && posX < texture.Bounds.Width && posY >= 0 && posY < texture.Bounds.Height)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if the given pixel on the given texture is transparent.
        /// </summary>
        public static bool IsPixelOnTextureTransparent(Texture2D texture, int posX, int posY)
        {
            uint[] pixels;
            pixels = new uint[1];
            // Reads one texel through a 1x1 rectangle. XNA rejects a rectangle outside the
            // texture, so check IsPixelWithinTextureBounds first.
            texture.GetData<uint>(0, new Rectangle(posX, posY, 1, 1), pixels, 0, 1);

            // Red is the low byte and alpha the top byte. The float Color constructor clamps to
            // 0..1, so only whether alpha is zero carries through.
            Color pixelColor = new Color((float)(pixels[0] & 0x000000FF), (float)((pixels[0] & 0x0000FF00) >> 8),
                (float)((pixels[0] & 0x00FF0000) >> 16), (float)(((pixels[0] & 0xFF000000) >> 24)));
            if (pixelColor.A <= 0)
            {
                return true;
            }

            return false;
        }

    }
}
