/*
 * Defines the steel boots item. BootArmor gets the texture and item names, and then the inventory
 * item type is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceGame.Entities.Items.Armor
{
    class SteelBoots : BootArmor
    {
        private static string _itemName = "Steel Boots";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.STEEL_BOOTS;
        private static string _textureName = "steel_boot";

        public SteelBoots() : base(_textureName, _itemName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
