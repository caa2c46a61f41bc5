/*
 * Refined variant of Saphire that passes its own texture name to the base, then sets its inventory
 * type and display name.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SignsOfLife.Entities.Items.Materials.Minerals.Gems
{
	class SaphireRefined : Saphire
	{
		public SaphireRefined()
			: base( "gem_sapphire_refined" )
		{
			this.NewInventoryItemType = SpaceGame.Items.InventoryItemType.GEM_SAPPHIRE_REFINED;

			Name = "Refined Sapphire";
        }
    }
}
