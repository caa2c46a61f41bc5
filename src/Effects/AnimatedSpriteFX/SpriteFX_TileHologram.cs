/*
 * Sets up a four-frame animated effect from the inventory sprite sheet and draws the frame chosen
 * by the current sprite index.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace SpaceGame.Effects.AnimatedSpriteFX
{
    class SpriteFX_TileHologram : AnimatedSpriteEffect
    {
        protected static String _inventorySpriteSheetPath = "SpriteSheets/InventorySpriteSheet";

        public SpriteFX_TileHologram() {
        }
        protected override void LoadContent() {
            base.LoadContent();
            //setup texture stuff
            _texture = ContentHandler.GetTexture(_inventorySpriteSheetPath);
            // The frames are added in order, so _spriteIndex values 0 to 3 select tile_holo_0 to
            // tile_holo_3.
            _spriteBounds.Add(ContentHandler.GetItemTextureBounds("tile_holo_0"));
            _spriteBounds.Add(ContentHandler.GetItemTextureBounds("tile_holo_1"));
            _spriteBounds.Add(ContentHandler.GetItemTextureBounds("tile_holo_2"));
            _spriteBounds.Add(ContentHandler.GetItemTextureBounds("tile_holo_3"));

        }

        public override void Draw(SpriteBatch spriteBatch, Vector2 globalPosition, Vector2 screenGameFieldPosition, float scale, Color color) {
            Rectangle bounds = _spriteBounds[_spriteIndex];
            // The global position is made screen-relative by subtracting the game field position,
            // and the origin is the frame centre, so scaling grows the sprite around that point.
            spriteBatch.Draw(_texture, globalPosition - screenGameFieldPosition, bounds, color, 0, new Vector2(bounds.Width * .5f, bounds.Height * .5f), scale, SpriteEffects.None, 0);
        }
    }
    
}
