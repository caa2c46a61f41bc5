using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Effects.AnimatedSpriteFX
{
    /// <summary>
    /// An animated, medium-sized fire.
    /// </summary>
    class SpriteFX_MediumFire : AnimatedSpriteEffect
    {
        /// <summary>
        /// Fire frames come from the inventory sprite sheet rather than a separate effect sheet.
        /// </summary>
        protected static string _inventorySpriteSheetPath = "SpriteSheets/InventorySpriteSheet";

        public SpriteFX_MediumFire() : base() { }

        #region Content Loading Methods

        /// <summary>
        /// Loads this effect's specific content.  Only done once, when the effect is first created
        /// and before it is used.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();

            // Load Textures
            _texture = ContentHandler.GetTexture(_inventorySpriteSheetPath);

            // Load Sprite Bounds
            _spriteBounds.Add(ContentHandler.GetItemTextureBounds("fire_medium_0"));
            // Frames are added in order 0 to 6, and the sprite index picks among them, so it must
            // stay below seven; add frames in sequence to extend the animation.
            _spriteBounds.Add(ContentHandler.GetItemTextureBounds("fire_medium_1"));
            _spriteBounds.Add(ContentHandler.GetItemTextureBounds("fire_medium_2"));
            _spriteBounds.Add(ContentHandler.GetItemTextureBounds("fire_medium_3"));
            _spriteBounds.Add(ContentHandler.GetItemTextureBounds("fire_medium_4"));
            _spriteBounds.Add(ContentHandler.GetItemTextureBounds("fire_medium_5"));
            _spriteBounds.Add(ContentHandler.GetItemTextureBounds("fire_medium_6"));
        }

        #endregion // Content Loading Methods

        #region Draw Methods

        /// <summary>
        /// Allows drawing of this effect.
        /// </summary>
        /// <param name="spriteBatch">SpriteBatch to draw to.</param>
        /// <param name="globalPosition">Where the center of the animation should be placed, world-relative.</param>
        /// <param name="screenGameFieldPosition">X and Y position of the screen's upper left corner.</param>
        /// <param name="scale">How much to scale the animation.</param>
        public override void Draw(SpriteBatch spriteBatch, Vector2 globalPosition, Vector2 screenGameFieldPosition, float scale)
        {
            // Each frame may differ in size, so bounds are read per frame.
            Rectangle bounds = _spriteBounds[_spriteIndex];
            // The origin is the frame's center, so the effect is centered on the given position
            // and scales around it rather than around the top-left corner.
            spriteBatch.Draw(
                texture: _texture,
                position: globalPosition - screenGameFieldPosition,
                sourceRectangle: bounds,
                color: Color.White,
                rotation: 0,
                origin: new Vector2(bounds.Width * 0.5f, bounds.Height * 0.5f),
                scale: scale,
                effects: SpriteEffects.None,
                layerDepth: 0);
        }

        #endregion // Draw Methods
    }
}
