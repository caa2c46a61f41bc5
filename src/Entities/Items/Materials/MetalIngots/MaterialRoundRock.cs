/*
 * Two stackable rock materials, round and brown, that differ only in texture, display name and
 * inventory type; both set MaterialType to ROCK.
 */
using SpaceGame.Crafting;
using SpaceGame.Types;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials.MetalIngots
{
	class MaterialRoundRock : Material
	{
		public MaterialRoundRock()
			:base( "stone_round" )
		{
			this.Name = "Round Rock";
			NewInventoryItemType = InventoryItemType.ROUND_ROCK;
			this.MaterialType = MaterialType2.ROCK;
			Stackable = true;
		}
	}

	class MaterialBrownRock : Material
	{
		public MaterialBrownRock()
			:base( "stone_brown" )
		{
			this.Name = "Brown Rock";
			NewInventoryItemType = InventoryItemType.BROWN_ROCK;
			this.MaterialType = MaterialType2.ROCK;
			Stackable = true;
		}
	}
}
