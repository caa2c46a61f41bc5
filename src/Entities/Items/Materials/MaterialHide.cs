/*
 * Stackable hide material built like feather and wool: "hide" goes to the Material base, then
 * name, inventory and material types.
 */
using SpaceGame.Items;
using SpaceGame.Types;

namespace SpaceGame.Entities.Items.Materials
{
    class MaterialHide : Material
    {
        public MaterialHide()
            : base("hide")
        {
            this.Name = "Hide";
            this.Stackable = true;
            this.NewInventoryItemType = InventoryItemType.HIDE;
            this.MaterialType = MaterialType2.HIDE;
        }
    }
}
