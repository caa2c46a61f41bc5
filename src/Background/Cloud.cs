/*
 * Positions and draws one background cloud in a parallax layer. Update sets its height from how
 * deep the target entity is relative to ground level, drifts it left and wraps it across the
 * screen edges. Draw fades it by its Distance, and it reads the X and Y that Update last set.
 */
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Entities;

namespace SpaceGame.Background
{
    /// <summary>
    /// Creates a Cloud.
    /// </summary>
    internal class Cloud : ParallaxItem
    {
        /// <summary>
        /// Initializes a new instance of the Cloud class.
        /// </summary>
        /// <param name="y"> The y coordinate</param>
        public Cloud(float x, float y, Texture2D texture, Rectangle spriteBounds, float scale)
            : base(x, y, texture, spriteBounds, scale)
        {
        }

        /// <summary>
        /// Updates (the logic for) the Cloud.
        /// </summary>
        public override void Update(GameTime gameTime, Map map, Entity targetEntity, Vector2 screenGameFieldPosition, float offsetY)
        {
            int groundY = map.GroundLevelTileY;
            float viewableBackgroundHeight = SpaceGame.SCREEN_HEIGHT / 2.5f;
            // Ground tile row times 32 pixels gives the ground depth; for ground row 100 (3200 px)
            // and a target at Y 1600 this is 0.5.
            float playerPercent = targetEntity.Y / ((float)groundY * 32); // 0 to 1
            // Scaling by Distance makes layers with small Distance move vertically less; e.g. 0.5
            // of a 288-pixel band at Distance 0.5 gives 72.
            float cloudHeight = playerPercent * viewableBackgroundHeight * Distance;
            this.Y = cloudHeight + offsetY;
            // The drift factor runs from 1.0 at Distance 0 down to 0.2 at Distance 1, so the
            // farthest clouds still move at a fifth of the map's cloud speed.
            this.X -= (((float)gameTime.ElapsedGameTime.Milliseconds / 1000) * map.CloudSpeedPerSecond * ((((1 - Distance) * 0.8f) + 0.2f)));

            // The sprite is drawn around its center, so half the scaled width is added before
            // testing whether it has fully left the left edge; it then reappears just beyond the
            // right edge.
            if (this.X + this.Width / 2 * this._scale < 0)
            {
                this.X = SpaceGame.SCREEN_WIDTH + this.Width / 2 * this._scale;
            }
            if (this.X - this.Width / 2 * this._scale > SpaceGame.SCREEN_WIDTH)
            {
                this.X = 0 - this.Width / 2 * this._scale;
            }

        }

        /// <summary>
        /// Draws the Cloud
        /// 
        /// </summary>
        public override void Draw(SpriteBatch spriteBatch, Vector2 screenGameFieldPosition, Color tintColor)
        {
            Color tColor = Color.White;

            // Distance 0 keeps the full tint and Distance 1 is fully transparent.
            tColor = Color.Lerp(tintColor, Color.Transparent, Distance);

            if (!this.isFlipped)
            {
                spriteBatch.Draw(this._texture, new Vector2(this.X + this._startingOffset.X, this.Y + this._startingOffset.Y), this._spriteBounds, tColor, 0, 
                    new Vector2(Width / 2, Height / 2), this._scale, SpriteEffects.None, 0);
            }
            else
            {
                spriteBatch.Draw(this._texture, new Vector2(this.X + this._startingOffset.X, this.Y + this._startingOffset.Y), this._spriteBounds, tColor, 0,
                    new Vector2(Width / 2, Height / 2), this._scale, SpriteEffects.FlipHorizontally, 0);
            }
        }
    }
}
