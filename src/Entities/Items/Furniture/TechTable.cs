/*
 * Two furniture items, a round tech table and a tech keg. Each passes its texture name to
 * FurnitureItem, sets its name and description, enables StandOn with StandOnOptional, and sets its
 * own inventory type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Types;
using SpaceGame.Items;
using SpaceGame.Entities.Items.Armor;
using SpaceGame.Crafting;


namespace SpaceGame.Entities.Items.Furniture
{
	class TechTable : FurnitureItem
	{
		public TechTable()
            : base("tech_table_round")
		{
			Name = "Round Tech Table";
			Description = "A sweet techmological table.";
			this.StandOn = true;
			this.StandOnOptional = true;
			this.NewInventoryItemType = InventoryItemType.TECH_TABLE;
		}
	}

	class TechKeg : FurnitureItem
	{
		public TechKeg()
            : base("tech_keg")
		{
			Name = "Tech Keg";
			Description = "An.";
			this.StandOn = true;
			this.StandOnOptional = true;
			this.NewInventoryItemType = InventoryItemType.TECH_KEG;
		}
	}	
}
