/*
 * Boombox inventory item using the "boombox" texture bounds, in the "Musical Device" category.
 */
using SpaceGame.Crafting;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials
{
	class Boombox : InventoryItem
	{
		public Boombox()
			: base( 0, 0, ContentHandler.GetItemTextureBounds( "boombox" ) )
		{
			Category = "Musical Device";

			this.Name = "Boombox";
			this.NewInventoryItemType = InventoryItemType.BOOMBOX;
		}

	}
}
