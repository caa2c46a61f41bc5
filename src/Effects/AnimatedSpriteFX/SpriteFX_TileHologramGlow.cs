/*
 * Animated glow effect whose frames are four regions of the inventory sprite sheet. LoadContent
 * fills the frame list, and both Draw overloads then draw the frame at _spriteIndex, centered on a
 * world position shifted by the camera position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Effects.AnimatedSpriteFX
{
	class SpriteFX_TileHologramGlow : AnimatedSpriteEffect
	{
		public SpriteFX_TileHologramGlow()
		{
		}

		protected static string _inventorySpriteSheetPath = "SpriteSheets/InventorySpriteSheet";

		protected override void LoadContent()
		{
			base.LoadContent();

			_texture = ContentHandler.GetTexture( _inventorySpriteSheetPath );

			// List position is the frame index, so glow_0 becomes frame 0. Draw reads
			// _spriteBounds[_spriteIndex], so LoadContent must run first and the index must stay
			// within 0 to 3.
			_spriteBounds.Add( ContentHandler.GetItemTextureBounds( "tile_holo_glow_0" ) );
			_spriteBounds.Add( ContentHandler.GetItemTextureBounds( "tile_holo_glow_1" ) );
			_spriteBounds.Add( ContentHandler.GetItemTextureBounds( "tile_holo_glow_2" ) );
			_spriteBounds.Add( ContentHandler.GetItemTextureBounds( "tile_holo_glow_3" ) );
		}

		public override void Draw( SpriteBatch spriteBatch, Vector2 globalPosition, Vector2 screenGameFieldPosition, float scale )
		{
			// Half the frame size as origin centers the frame on globalPosition, with no rotation.
			Rectangle sourceBounds = _spriteBounds[_spriteIndex];

			spriteBatch.Draw(	_texture,
								globalPosition - screenGameFieldPosition,
								sourceBounds,
								Color.White,
								0f,
								new Vector2( sourceBounds.Width * 0.5f, sourceBounds.Height * 0.5f ),
								scale,
								SpriteEffects.None,
								0f );
		}

		/// <summary>
		/// Same as the other overload, but tinted with the given color instead of white.
		/// </summary>
		public override void Draw( SpriteBatch spriteBatch, Vector2 globalPosition, Vector2 screenGameFieldPosition, float scale, Color color )
		{
			Rectangle sourceBounds = _spriteBounds[_spriteIndex];

			spriteBatch.Draw(	_texture,
								globalPosition - screenGameFieldPosition,
								sourceBounds,
								color,
								0f,
								new Vector2( sourceBounds.Width * 0.5f, sourceBounds.Height * 0.5f ),
								scale,
								SpriteEffects.None,
								0f );
		}
	}
}
