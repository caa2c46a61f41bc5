/*
 * Defines the platinum boots armor piece: the BootArmor base gets the boot texture and display
 * name, and the constructor sets the inventory type.
 */
using SpaceGame.Items;
using SpaceGame;

namespace SpaceGame.Entities.Items.Armor
{
    class PlatinumBoots : BootArmor
    {
        private static string _itemName = "Platinum Boots";
        private static InventoryItemType _itemType = InventoryItemType.PLATINUM_BOOTS;

        private static string _textureName = "platinum_boot";

        public PlatinumBoots() : base(_textureName, _itemName) {
            NewInventoryItemType = _itemType;
        }
    }
}
