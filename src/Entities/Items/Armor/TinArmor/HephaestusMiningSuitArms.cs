
/*
 * Defines the mining suit arms by passing a texture name, an item name and four arm-part texture
 * names to ArmArmor, then setting the inventory item type. The front and back names are identical
 * for each part, so the front and back parameters receive the same upper-arm and forearm names.
 */
namespace SpaceGame.Entities.Items.Armor.TinArmor
{
    class HephaestusMiningSuitArms : ArmArmor
    {
        private static string _itemName = "Hephaestus Mining Arms";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.HEPHAESTUS_MINING_SUIT_ARMS;
        private static string _textureName = "mining_arms";
        private static string _frontUpperArmTextureName = "h_mining_upperarm";
        private static string _backUpperArmTextureName = "h_mining_upperarm";
        private static string _frontLowerArmTextureName = "h_mining_forearm";
        private static string _backLowerArmTextureName = "h_mining_forearm";

        public HephaestusMiningSuitArms()
            : base(_textureName, _itemName, _frontUpperArmTextureName, _backUpperArmTextureName, _frontLowerArmTextureName, _backLowerArmTextureName)
        {
            this.NewInventoryItemType = _itemType;
        }
    }
}
