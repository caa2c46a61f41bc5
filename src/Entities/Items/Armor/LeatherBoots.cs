/*
 * Leather boots: a BootArmor with a fixed name and texture that tags itself with the LEATHER_BOOTS
 * item type.
 */
using Microsoft.Xna.Framework;

namespace SpaceGame.Entities.Items.Armor
{
    class LeatherBoots : BootArmor
    {
        private static string _itemName = "Leather Boots";
        private static global::SpaceGame.Items.InventoryItemType _itemType = global::SpaceGame.Items.InventoryItemType.LEATHER_BOOTS;
        private static string _textureName = "leather_boot";

        /// <summary>
        /// Static fields are initialised before any instance constructor runs, so they can feed the
        /// base call.
        /// </summary>
        public LeatherBoots() : base(_textureName, _itemName)
        {
            NewInventoryItemType = _itemType;
        }
    }
}
