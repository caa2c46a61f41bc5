/*
 * Defines the standard lens inventory item, taking texture bounds from ContentHandler and setting
 * category, name and item type.
 */
using Microsoft.Xna.Framework;
using SpaceGame;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials
{
	class Lens : InventoryItem
	{
		public Lens() : base(0,0, ContentHandler.GetItemTextureBounds("meg_lens_standard"))
		{
			Category = "MEG Equipment";
			Name = "Standard Lens";
			NewInventoryItemType = InventoryItemType.LENS_STANDARD;
		}

	}
}
