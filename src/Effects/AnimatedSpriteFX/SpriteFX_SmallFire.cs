/*
 * Small fire animation drawn from frames cut out of the inventory sprite sheet. LoadContent
 * appends the frame rectangles to _spriteBounds in playback order. Draw renders whichever frame
 * _spriteIndex selects, centred on the given position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Utils;

namespace SpaceGame.Effects.AnimatedSpriteFX
{
	class SpriteFX_SmallFire : AnimatedSpriteEffect
    {
		public SpriteFX_SmallFire()
		{
			
		}

        protected static string _inventorySpriteSheetPath = "SpriteSheets/InventorySpriteSheet";

		protected override void LoadContent()
		{
			base.LoadContent();

			_texture = ContentHandler.GetTexture( _inventorySpriteSheetPath );
			// List order is frame order, and Draw indexes this list with _spriteIndex, so the
			// index must stay below the number of frames added.
			_spriteBounds.Add( ContentHandler.GetItemTextureBounds( "fire_small_0" ) );
			_spriteBounds.Add( ContentHandler.GetItemTextureBounds( "fire_small_1" ) );
			_spriteBounds.Add( ContentHandler.GetItemTextureBounds( "fire_small_2" ) );
            _spriteBounds.Add(ContentHandler.GetItemTextureBounds("fire_small_3"));
            _spriteBounds.Add(ContentHandler.GetItemTextureBounds("fire_small_4"));
            _spriteBounds.Add(ContentHandler.GetItemTextureBounds("fire_small_5"));
			_spriteBounds.Add( ContentHandler.GetItemTextureBounds( "fire_small_6" ) );
			_spriteBounds.Add( ContentHandler.GetItemTextureBounds( "fire_small_7" ) );

		}

		public override void Draw ( SpriteBatch spriteBatch, Vector2 globalPosition, Vector2 screenGameFieldPosition, float scale)
		{            
			Rectangle currentFrame = _spriteBounds[_spriteIndex];

			// Subtracting the screen position turns world coordinates into screen coordinates. The
			// origin at half the frame size centres the sprite on globalPosition and makes scale
			// grow it around that centre.
			spriteBatch.Draw( _texture, globalPosition - screenGameFieldPosition, currentFrame, Color.White, 0, new Vector2( currentFrame.Width * .5f, currentFrame.Height * .5f ), scale, SpriteEffects.None, 0 );
		}
	}
}
