/*
 * Tech med cabinet furniture built from the "tech_med_cabinet" texture with the TECH_MED_CABINET
 * type; unlike TechBar, it sets both StandOn and StandOnOptional.
 */
using Microsoft.Xna.Framework;

using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Furniture
{
    class TechMedCabinet : FurnitureItem
    {
        public TechMedCabinet()
            : base("tech_med_cabinet")
        {
            Name = "Tech Med Cabinet";
            Description = "An.";

            StandOn = true;
            StandOnOptional = true;

            NewInventoryItemType = InventoryItemType.TECH_MED_CABINET;
        }
    }
}
