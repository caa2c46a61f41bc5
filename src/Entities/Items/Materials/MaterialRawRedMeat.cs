/*
 * Raw red meat organic material built from the "meat_red" texture; it is stackable, typed
 * RAW_RED_MEAT in the inventory and MEAT as its material.
 */
using SignsOfLife.Entities.Items.Materials;
using SpaceGame.Items;
using SpaceGame.Types;

namespace SpaceGame.Entities.Items.Materials
{
    class MaterialRawRedMeat : OrganicMaterial
    {
        public MaterialRawRedMeat()
            : base("meat_red")
        {
            Name = "Raw Red Meat";
            Description = "Delicious raw red meat. You should probably cook it";
            Stackable = true;
            NewInventoryItemType = InventoryItemType.RAW_RED_MEAT;
            MaterialType = MaterialType2.MEAT;
        }
    }
}
