/*
 * Defines copper ore as an ore item with its texture key, display name, inventory type and copper
 * ore material type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SpaceGame.Types;

namespace SpaceGame.Entities.Items.Materials {
    class CopperOre : SignsOfLife.Entities.Items.Materials.Ores.Ore {

        public CopperOre()
            : base("ore_copper") {
            this.Name = "Copper Ore";
            NewInventoryItemType = InventoryItemType.COPPER_ORE;
            this.MaterialType = MaterialType2.COPPER_ORE;
        }
    }
}
