/*
 * Shotgun shell ammo item that passes its texture name to the Ammo base and sets its display name,
 * inventory type and projectile.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Entities.Items.Weapons.Guns.Projectiles
{
	class Ammo_ShotgunShell : Ammo
	{
		public Ammo_ShotgunShell() : base( _itemTextureName )
		{
			this.Name = "Shotgun Shell";

			this.NewInventoryItemType = global::SpaceGame.Items.InventoryItemType.AMMO_SHOTGUNSHELL;

			base.Projectile = new Round_9mm( 0f, 0f, 0, 0, 0f, null );
		}


		/// <summary>
		/// Static initializers run before any instance is built, so this value is already set when
		/// the constructor passes it to base.
		/// </summary>
		private static string _itemTextureName = "ammo_shotgun";
		private static string _compiledTexturePath = "SpriteSheets/InventorySpriteSheet";
		private static string _textureMapPath = "SpriteSheets/InventorySpriteSheetMap";
	}
}
