
/*
 * Defines the patchwork arms by passing a texture name, an item name and four arm-part names to
 * ArmArmor, then setting the inventory item type. The front and back parameters get identical
 * upper-arm and forearm names.
 */
namespace SpaceGame.Entities.Items.Armor.TinArmor
{
    class PatchworkArms : ArmArmor
    {
        private static string _itemName = "Patchwork Arms";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.PATCHWORK_ARMS;
        private static string _textureName = "patchwork_arms";
        private static string _frontUpperArmTextureName = "patchwork_upperarm";
        private static string _backUpperArmTextureName = "patchwork_upperarm";
        private static string _frontLowerArmTextureName = "patchwork_forearm";
        private static string _backLowerArmTextureName = "patchwork_forearm";

        public PatchworkArms()
            : base(_textureName, _itemName, _frontUpperArmTextureName, _backUpperArmTextureName, _frontLowerArmTextureName, _backLowerArmTextureName)
        {
            this.NewInventoryItemType = _itemType;
        }
    }
}
