/*
 * Inventory item for an access card, drawn from the "access_card" texture region, with Category
 * and Name set to the same label.
 */
using Microsoft.Xna.Framework;

namespace SpaceGame.Entities.Items.Materials
{
	class AccessCard : global::SpaceGame.Items.InventoryItem
	{
		public AccessCard() : base( 0, 0, ContentHandler.GetItemTextureBounds( "access_card" ) )
		{
			this.Category = "Access Card";
			this.Name = "Access Card";

			this.NewInventoryItemType = global::SpaceGame.Items.InventoryItemType.ACCESS_CARD;
		}
	}
}
