/*
 * Defines the iron helmet: it passes its texture and display name to HelmetArmor, sets its
 * inventory item type, and has the skin drawn beneath the helmet.
 */
using Demina;
using Microsoft.Xna.Framework;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor {
    class IronHelmet : HelmetArmor {
        private static string _itemName = "Iron Helmet";
        private static InventoryItemType _itemType = InventoryItemType.IRON_HELMET;
        private static string _textureName = "iron_helmet";

        public IronHelmet()
            : base(_textureName, _itemName) {
            NewInventoryItemType = _itemType;
            _drawSkinUnder = true;
        }
    }
}
