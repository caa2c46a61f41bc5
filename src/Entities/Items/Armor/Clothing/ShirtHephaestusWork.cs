/*
 * Defines the Hephaestus work shirt by passing fixed texture names to ShirtClothing and then
 * setting its inventory item type after the base constructor has run. As with the leather jacket,
 * the upper-arm and forearm names are each passed twice, so both pairs of arm parameters get the
 * same names.
 */
using SpaceGame.Entities.Items;// ItemAnimation

namespace SpaceGame.Entities.Items.Armor.Clothing
{
    class ShirtHephaestusWork : ShirtClothing
    {
        private static string _itemTextureName = "shirt_hephaestus_workshirt";
        private static string _itemName = "Hephaestus Work Shirt";
        private static string _torsoTextureName = "hephaestus_workshirt_torso";
        private static string _upperArmTextureName = "hephaestus_workshirt_upperarm";
        private static string _forearmTextureName = "hephaestus_workshirt_forearm";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.HEPH_WORK_SHIRT;

        public ShirtHephaestusWork() : base(_itemTextureName, _itemName, _torsoTextureName, _upperArmTextureName, _forearmTextureName, _upperArmTextureName, _forearmTextureName)
        {
            this.NewInventoryItemType = _itemType;
        }

        
    }
}
