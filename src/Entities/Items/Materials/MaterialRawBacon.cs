/*
 * Stackable organic raw-bacon item that takes its sprite from the meat_bacon entry and is tagged
 * with the meat material type.
 */
using SignsOfLife.Entities.Items.Materials;
using SpaceGame.Items;
using SpaceGame.Types;

namespace SpaceGame.Entities.Items.Materials
{
    class MaterialRawBacon : OrganicMaterial
    {
        public MaterialRawBacon()
            : base("meat_bacon")
        {
            Name = "Raw Bacon";
            Description = "Delicious!";

            Stackable = true;
            NewInventoryItemType = InventoryItemType.RAW_BACON;
            MaterialType = MaterialType2.MEAT;
        }
    }
}
