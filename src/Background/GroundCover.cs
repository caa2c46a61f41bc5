/*
 * Positions a parallax ground decoration. Its height follows how high the target entity is
 * relative to the map's ground level, scaled by the layer's distance. Its horizontal position
 * wraps from one screen edge to the other. Draw renders the sprite with the caller's tint and then
 * an overlay region whose colour and opacity both grow with Distance.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SpaceGame.Entities;

namespace SpaceGame.Background
{
    class GroundCover : ParallaxItem
    {
        public GroundCover(float x, float y, Texture2D texture, Rectangle spriteBounds, float scale)
            : base(x, y, texture, spriteBounds, scale)
        {

        }

        public override void Update(GameTime gameTime, Map map, Entity targetEntity, Vector2 screenGameFieldPosition, float offsetY)
        {
            float groundLevel = map.GroundLevelTileY;
            float groundLevelPixel = SpaceGame.SCREEN_HEIGHT;
            // Equals 1 when the entity is at Y 0 and 0 at Y = GroundLevelTileY * 64. With
            // GroundLevelTileY 100, an entity at Y 3200 gives 1 - 3200 / 6400 = 0.5.
            float scalar = (1 - (targetEntity.Y / (map.GroundLevelTileY * 2 * 32)));
            // Layers with Distance 1 do not shift at all, while nearer layers shift by up to a
            // full screen height times scalar.
            float moveUp = scalar * (groundLevelPixel * -(1 - Distance));

            // With scalar 0.5 and Distance 0.2, moveUp is 0.5 * H * -0.8 = -0.4H, so Y = 1.4H -
            // 350 + offsetY, where H is the screen height; the result is recomputed each frame and
            // does not accumulate.
            Y = (SpaceGame.SCREEN_HEIGHT - moveUp) - 350 + offsetY;

            // X is the sprite centre, so once its scaled right edge passes the left edge of the
            // screen, the sprite jumps to just past the right edge, and the next check sends it
            // back the other way.
            if (X + (Width / 2 * _scale) < 0)
            {
                X = SpaceGame.SCREEN_WIDTH + (Width / 2 * _scale);
            }

            if (X - (Width / 2 * _scale) > SpaceGame.SCREEN_WIDTH)
            {
                X = 0 - (Width / 2 * _scale);
            }
        }

        //x is left and right
        //y is up and down
        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Color tintColor)
        {
            Color colorA = Color.White;
            float percent = Distance;
            Color colorB = Color.Lerp(colorA, Color.Blue, percent);
            Color colorC = Color.White;

            // The overlay starts from a fixed colour and moves toward the tint as Distance grows;
            // it is then drawn at opacity Distance, so Distance 0 hides it and Distance 1 draws it
            // as the full tint.
            Color overlayColor = new Color(189, 147, 120);
            overlayColor = Color.Lerp(overlayColor, tintColor, percent);

            if (!isFlipped)
            {
                // The origin at half width and height makes X and Y plus _startingOffset the
                // sprite centre; the flipped branch mirrors both the base and the overlay passes.
                spriteBatch.Draw(_texture, new Vector2(X + _startingOffset.X, Y + _startingOffset.Y), _spriteBounds, tintColor, 0, new Vector2(Width / 2, Height / 2), new Vector2(_scale, _scale), SpriteEffects.None, 0);
                spriteBatch.Draw(_texture, new Vector2(X + _startingOffset.X, Y + _startingOffset.Y), OverlayBounds, overlayColor * percent, 0, new Vector2(Width / 2, Height / 2), new Vector2(_scale, _scale), SpriteEffects.None, 0);
            }
            else
            {
                spriteBatch.Draw(_texture, new Vector2(X + _startingOffset.X, Y + _startingOffset.Y), _spriteBounds, tintColor, 0, new Vector2(Width / 2, Height / 2), new Vector2(_scale, _scale), SpriteEffects.FlipHorizontally, 0);
                spriteBatch.Draw(_texture, new Vector2(X + _startingOffset.X, Y + _startingOffset.Y), OverlayBounds, overlayColor * percent, 0, new Vector2(Width / 2, Height / 2), new Vector2(_scale, _scale), SpriteEffects.FlipHorizontally, 0);
            }
        }
    }
}
