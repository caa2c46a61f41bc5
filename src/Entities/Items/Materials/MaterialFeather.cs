/*
 * Stackable feather material: passes "feather" to the Material constructor, then sets its name,
 * inventory item type and material type.
 */
using SpaceGame.Items;
using SpaceGame.Types;

namespace SpaceGame.Entities.Items.Materials
{
    class MaterialFeather : Material
    {
        public MaterialFeather()
            : base("feather")
        {
            this.Name = "Feather";
            this.Stackable = true;
            this.NewInventoryItemType = InventoryItemType.FEATHER;
            this.MaterialType = MaterialType2.FEATHER;
        }
    }
}
