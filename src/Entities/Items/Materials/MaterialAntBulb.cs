/*
 * Defines the ant bulb organic material from the "ant_bulb" texture, setting its name, inventory
 * type and stacking.
 */
using SignsOfLife.Entities.Items.Materials;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Materials
{
    class MaterialAntBulb : OrganicMaterial
    {
        public MaterialAntBulb()
            : base("ant_bulb")
        {
            Name = "Ant Bulb";
            // Setting Stackable lets several bulbs share one inventory slot.
            Stackable = true;
            NewInventoryItemType = InventoryItemType.ANT_BULB;
        }
    }
}
