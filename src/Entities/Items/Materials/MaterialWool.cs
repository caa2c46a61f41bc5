/*
 * Stackable wool material: "wool" goes to the Material constructor, and the name, inventory item
 * type and material type follow.
 */
using SpaceGame.Items;
using SpaceGame.Types;

namespace SpaceGame.Entities.Items.Materials
{
    class MaterialWool : Material
    {
        public MaterialWool()
            : base("wool")
        {
            this.Name = "Wool";
            this.Stackable = true;
            this.NewInventoryItemType = InventoryItemType.WOOL;
            this.MaterialType = MaterialType2.WOOL;
        }
    }
}
