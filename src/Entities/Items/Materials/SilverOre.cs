/*
 * Silver ore item built on Ore with the "ore_silver" texture and SILVER_ORE as both its item and
 * material type.
 */
using SpaceGame.Crafting;
using SignsOfLife.Entities.Items.Materials.Ores;
using SpaceGame.Types;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials
{
	class SilverOre : Ore
	{
		public SilverOre()
			: base( "ore_silver" )
		{
			this.Name = "Silver Ore";
			this.NewInventoryItemType = InventoryItemType.SILVER_ORE;
			this.MaterialType = MaterialType2.SILVER_ORE;
		}
	}
}
