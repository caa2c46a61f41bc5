/*
 * Anthracite ore material. Ore supplies the materials category and stacking, and this class adds
 * the name, description, the ANTHRACITE_ORE inventory type and the matching MaterialType2 value.
 */
using SignsOfLife.Entities.Items.Materials.Ores;
using SpaceGame.Items;
using SpaceGame.Types;

namespace SpaceGame.Entities.Items.Materials
{
    class AnthraciteOre : Ore
    {
        public AnthraciteOre()
            : base("anthracite")
        {
            Name = "Anthracite";
            Description = "A hard, compact variety of mineral coal that has a high luster. It can be used as an additive to refine iron ore into steel.";

            NewInventoryItemType = InventoryItemType.ANTHRACITE_ORE;
            MaterialType = MaterialType2.ANTHRACITE_ORE;
        }
    }
}
