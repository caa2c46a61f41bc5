/*
 * Defines tin ore as an ore item with its texture key, display name, inventory type and tin ore
 * material type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceGame.Items;
using SpaceGame.Types;

namespace SpaceGame.Entities.Items.Materials {
    class TinOre : SignsOfLife.Entities.Items.Materials.Ores.Ore {

        public TinOre()
            : base("ore_tin") {
            this.Name = "Tin Ore";
            NewInventoryItemType = InventoryItemType.TIN_ORE;
            this.MaterialType = MaterialType2.TIN_ORE;
        }
    }
}
