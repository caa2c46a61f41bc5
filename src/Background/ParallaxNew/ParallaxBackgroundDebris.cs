/*
 * Draws one piece of background debris with a strip of grass along its bottom edge, both placed
 * relative to a parent screen position and tinted by the caller. The constructor fixes each
 * sprite's horizontal flip at random, sizes the grass to the debris' drawn width and places it
 * over the debris' lower edge. Draw then skips any piece that lies wholly off-screen horizontally.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;// Camera
using SpaceGame.Particles;// FireParticleController
using Microsoft.Xna.Framework.Media;
using SpaceGame.Entities;

namespace SpaceGame.Background.ParallaxNew
{
    class ParallaxBackgroundDebris
    {
        private Texture2D _texture;
        private Texture2D _grassTexture;
        private Rectangle _spriteBounds;
        private Rectangle _grassSpriteBounds;

        private Vector2 _localPosition;
        private Vector2 _grassLocalPosition;

        private float _scale;
        private float _grassScale;

        private SpriteEffects _spriteEffects;
        private SpriteEffects _grassSpriteEffects;

        public ParallaxBackgroundDebris(Texture2D texture, Rectangle spriteBounds,
            Texture2D grassTexture, Rectangle grassSpriteBounds, Vector2 localPosition, float scale)
        {
            _texture = texture;
            _spriteBounds = spriteBounds;

            _grassTexture = grassTexture;
            _grassSpriteBounds = grassSpriteBounds;

            _localPosition = localPosition;
            _scale = scale;

            // Debris and grass are flipped independently, each with a one-in-two chance.
            if (MathUtils.random.NextDouble() < 0.5)
            {
                _spriteEffects = SpriteEffects.FlipHorizontally;
            }
            else
            {
                _spriteEffects = SpriteEffects.None;
            }

            if (MathUtils.random.NextDouble() < 0.5)
            {
                _grassSpriteEffects = SpriteEffects.FlipHorizontally;
            }
            else
            {
                _grassSpriteEffects = SpriteEffects.None;
            }

            // Scales the grass to the debris' drawn width. Debris 100 px wide at scale 0.5 draws
            // 50 px, so grass 200 px wide gets a scale of 0.25.
            _grassScale = (float)_spriteBounds.Width * _scale / (float)_grassSpriteBounds.Width;
            // The grass starts above the debris bottom by 40 percent of its own drawn height.
            // Grass 40 px tall at scale 0.25 draws 10 px, so it starts 4 px above the bottom.
            _grassLocalPosition = new Vector2(
                _localPosition.X,
                _localPosition.Y + (float)_spriteBounds.Height * _scale - (float)_grassSpriteBounds.Height * _grassScale / 2.5f);
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 parentScreenPosition, Color tintColor)
        {
            // Prevent stupidly long-distance drawing

            if (parentScreenPosition.X + _localPosition.X > SpaceGame.SCREEN_WIDTH)
            {
                // Skipped when the left edge lies past the right side of the screen.
                return;
            }
            // Skipped when the right edge, found from the debris' drawn width, lies left of the
            // screen; the grass shares that width. Vertical position is not checked.
            if (parentScreenPosition.X + _localPosition.X + ((float)_spriteBounds.Width * _scale) < 0)
            {
                return;
            }

            spriteBatch.Draw(_texture, parentScreenPosition + _localPosition, _spriteBounds, tintColor, 0f, Vector2.Zero, _scale, _spriteEffects, 0f);

            // Drawn second at the same layer depth, so with in-order sorting the grass covers the
            // debris' lower edge.
            spriteBatch.Draw(_grassTexture, parentScreenPosition + _grassLocalPosition, _grassSpriteBounds, tintColor, 0f, Vector2.Zero, _grassScale, _grassSpriteEffects, 0f);
        }
    }
}
