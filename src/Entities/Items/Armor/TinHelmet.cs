/*
 * Defines the tin helmet: it passes its texture and display name to HelmetArmor, sets its
 * inventory item type, and has the skin drawn underneath.
 */
using Demina;
using Microsoft.Xna.Framework;
using SpaceGame.Items;

namespace SpaceGame.Entities.Items.Armor {
    class TinHelmet : HelmetArmor {
        private static string _itemName = "Tin Helmet";
        private static InventoryItemType _itemType = InventoryItemType.TIN_HELMET;
        private static string _textureName = "tin_helmet";

        public TinHelmet()
            : base(_textureName, _itemName) {
            NewInventoryItemType = _itemType;
            _drawSkinUnder = true;
        }
    }
}
