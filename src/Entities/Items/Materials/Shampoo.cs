/*
 * Stackable shampoo inventory item in the "Cleaning Product" category, drawn with the "shampoo"
 * texture bounds.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Crafting;
using SpaceGame.Items;
using SpaceGame.Particles;
using SpaceGame.Types;


namespace SpaceGame.Entities.Items.Materials
{
	class Shampoo : InventoryItem
	{
		public Shampoo()
			: base( 0, 0, ContentHandler.GetItemTextureBounds( "shampoo" ) )
		{
			Category = "Cleaning Product";
			Stackable = true;

			this.Name = "shampoo";
			this.NewInventoryItemType = InventoryItemType.SHAMPOO;
		}
	}
}
